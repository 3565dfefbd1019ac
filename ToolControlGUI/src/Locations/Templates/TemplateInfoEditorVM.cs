using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Edits one work location template: its name (given once, when it is made) and which location
    /// generics it offers, each with or without a work order.
    /// </summary>
    public class TemplateInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        private int mTemplateId = -1;
        private string mName;
        private bool mIsNew;
        private bool mCanEditInfo;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public TemplateInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                OnPropertyChanged(nameof(Name));
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// A template keeps the name it was made with.
        /// </summary>
        public bool IsNew
        {
            get => mIsNew;
            private set
            {
                mIsNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// The location generics, marked when the template offers them.
        /// </summary>
        public List<TemplateGenericRow> Generics { get; private set; } = new List<TemplateGenericRow>();

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfTemplateUpdate template = null;
            if (id != -1)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    template = new LocationTemplateDb(connection).GetById(id);
                }
            }
            Load(template, permissions);
            IsNew = false;
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            Load(new WcfTemplateUpdate { Id = -1, Name = string.Empty, Generics = new WcfTemplateGenericJunction[0] }, permissions);
            IsNew = true;
        }

        /// <summary>
        /// The template as edited, to save or, with delete set, to delete.
        /// </summary>
        public WcfTemplateUpdate GetUpdate(bool delete)
        {
            return new WcfTemplateUpdate
            {
                Id = mTemplateId,
                Name = Name,
                Delete = delete,
                Generics = Generics.Where(g => g.IsIncluded).Select(g => new WcfTemplateGenericJunction(g.Generic.Id, g.WorkOrderEnabled)).ToArray()
            };
        }

        private void Load(WcfTemplateUpdate template, bool[] permissions)
        {
            Dictionary<int, WcfTemplateGenericJunction> junctions = (template?.Generics ?? new WcfTemplateGenericJunction[0]).ToDictionary(j => j.GenericId);
            List<WcfLocationGeneric> generics;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                // A deactivated generic is only listed while the template still offers it.
                generics = new LocationGenericDb(connection).GetListOfAll().Where(g => !g.Deactivated || junctions.ContainsKey(g.Id)).ToList();
            }

            mTemplateId = template?.Id ?? -1;
            mName = template?.Name;
            OnPropertyChanged(nameof(Name));
            Generics = generics.Select(g => new TemplateGenericRow(g, junctions.TryGetValue(g.Id, out var j), j.WorkOrderEnabled, () => Changed?.Invoke())).ToList();
            OnPropertyChanged(nameof(Generics));
            CanEditInfo = template != null && permissions != null && permissions[(int)Permissions.CreateLocationGenerics];
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One location generic in the template editor: whether the template offers it, and whether
    /// picking it asks for a work order.
    /// </summary>
    public class TemplateGenericRow : NotifyPropertyChangedBase
    {
        private readonly Action mChanged;
        private bool mIsIncluded;
        private bool mWorkOrderEnabled;

        public TemplateGenericRow(WcfLocationGeneric generic, bool isIncluded, bool workOrderEnabled, Action changed)
        {
            Generic = generic;
            mIsIncluded = isIncluded;
            mWorkOrderEnabled = workOrderEnabled;
            mChanged = changed;
        }

        public WcfLocationGeneric Generic { get; }

        public bool IsIncluded
        {
            get => mIsIncluded;
            set
            {
                mIsIncluded = value;
                OnPropertyChanged(nameof(IsIncluded));
                mChanged();
            }
        }

        public bool WorkOrderEnabled
        {
            get => mWorkOrderEnabled;
            set
            {
                mWorkOrderEnabled = value;
                OnPropertyChanged(nameof(WorkOrderEnabled));
                mChanged();
            }
        }
    }
}
