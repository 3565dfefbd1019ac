/*
 * Backs the favorites panel of an object editor. For a selected location it lists the favorites
 * set on that location itself and those inherited from other locations in its tree branch, and
 * lets the user add or remove its own ones. ChangeSelection and CreateNew load the list through
 * Refresh, which reads the database and rebuilds the sorted, filtered view. The add and delete
 * commands edit only the in-memory list, then call OnChanged, which marks the editor changed and
 * raises Changed. GetUpdate afterwards reports the ids of the local favorites.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations.Favorites
{
    public partial class FavoritesEditorView : UserControl
    {
        public FavoritesEditorView()
        {
            InitializeComponent();
        }
    }

    public class FavoritesEditorVM : AbstractFilteredDataGridColumns, AdminClient.IObjectEditorSubUI, IDisposable
    {
        private System.Windows.Data.CollectionViewSource mFavoritesCollection;
        private ToolControlSystem.ObservableCollectionRange<FavoriteDisplay> mFavorites;

        private bool mShow;
        private bool mCanEditSelectedLocation;
        private bool mIsChanged;

        public FavoritesEditorVM(IDisplayManagerInfo info)
            : base(info)
        {
            // The collection is created through the UI-thread helper, as the view over it is later
            // in Refresh.
            ToolControlGUI.ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mFavorites = new ToolControlSystem.ObservableCollectionRange<FavoriteDisplay>();
            });

            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.FavoritesEditor_Add, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x => AddCommandCanExecute()),
                ExecuteDelegate = x => AddCommandExecute()
            };

            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.FavoritesEditor_Delete, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x => DeleteCommandCanExecute((FavoriteDisplay)x)),
                ExecuteDelegate = x => DeleteCommandExecute((FavoriteDisplay)x)
            };
        }
        public System.ComponentModel.ICollectionView FavoritesView { get; private set; }
        public bool Show
        {
            get { return mShow; }
            set { mShow = value; OnPropertyChanged(nameof(Show)); }
        }

        public System.Collections.Generic.List<int> GetUpdate()
        {
            // Null means nothing changed since the last Refresh. After a change only local
            // favorites are listed, so inherited-only rows are left out.
            return mIsChanged ? mFavorites.Where(fav => fav.IsLocal).Select(fav => fav.LocationPath.Id).ToList() : null;
        }

        private void Refresh(int id, bool[] permissions)
        {
            mIsChanged = false;
            System.Collections.Generic.List<FavoriteDisplay> favorites;
            // A negative id, as CreateNew passes, shows nothing and never reads permissions, which
            // may then be null.
            if (id < 0)
            {
                Show = false;
                favorites = new System.Collections.Generic.List<FavoriteDisplay>();
            }
            else
            {
                ToolControlSystem.Wcf.WcfLocation locationInfo;

                System.Collections.Generic.List<ToolControlSystem.Wcf.WcfIdRelation> rawFavs = null;
                System.Collections.Generic.Dictionary<int, ToolControlSystem.DisplayClasses.NameId> locationPaths = null;
                using (System.Data.Common.DbConnection connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    locationInfo = new ToolControlDatabase.Getters.WcfLocationGetter(connection).GetByPrimaryKey(id);

                    if (locationInfo.LocationType.SupportsFavorites())
                    {
                        // Each relation pairs the location holding a favorite (Id1) with the
                        // favorite location (Id2), as the grouping below uses them.
                        rawFavs = new ToolControlDatabase.Getters.WcfLocationsFavoritesGetter(connection).FilterByLocationTreeBranch(id);

                        var locTreeDb = new ToolControlDatabase.Update.LocationTreeDb(connection);

                        // Paths are looked up for both ends of every relation, so the later
                        // lookups by Id1 and Id2 always find their key.
                        locationPaths = rawFavs
                            .SelectMany(fav => new System.Collections.Generic.List<int>() { fav.Id1, fav.Id2 })
                            .Distinct()
                            .Select(locId => new ToolControlSystem.DisplayClasses.NameId(locId, locTreeDb.GetLocationPath(locId)))
                            .ToDictionary(nameId => nameId.Id);
                    }
                }

                // permissions is indexed by the edit permission of the location's type, so the
                // array must cover that enum value.
                mCanEditSelectedLocation = permissions[(int)locationInfo.LocationType.GetCanEditInfoPermission()];
                // rawFavs stays null when the location type does not support favorites, and the
                // panel is hidden.
                if (rawFavs == null)
                {
                    Show = false;
                    favorites = new System.Collections.Generic.List<FavoriteDisplay>(0);
                }
                else
                {
                    Show = true;
                    // This builds one row per favorite location. Example: for id 5 with relations
                    // (5,9), (2,9) and (2,7), location 9 is local and inherited from 2, and
                    // location 7 is only inherited from 2.
                    favorites = rawFavs
                        .GroupBy(fav => fav.Id2)
                        .Select(favGrp =>
                        {
                            var locationPath = locationPaths[favGrp.Key];

                            var inheritedFrom = favGrp.Where(fav => fav.Id1 != id).Select(fav => locationPaths[fav.Id1]).ToList();
                            bool isLocal = favGrp.Any(fav => fav.Id1 == id);

                            return new FavoriteDisplay(locationPath, inheritedFrom, isLocal);
                        })
                        .ToList();
                }
            }

            // The list is filled before the view is rebuilt, so the new view starts with the
            // loaded rows.
            mFavorites.ClearAndAddRange(favorites);

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Only the first sort of the old view is carried over. With no old view, the list
                // sorts by path name ascending.
                var currentSorting = FavoritesView?.SortDescriptions.FirstOrDefault();
                mFavoritesCollection = new System.Windows.Data.CollectionViewSource { Source = mFavorites };
                FavoritesView = mFavoritesCollection.View;

                // The view is replaced rather than refreshed, so the filter and sort are set again
                // on each Refresh.
                FavoritesView.Filter = Filter;
                OnPropertyChanged(nameof(FavoritesView));

                if (currentSorting.HasValue)
                {
                    FavoritesView.SortDescriptions.Add(currentSorting.Value);
                }
                else
                {
                    FavoritesView.SortDescriptions.Add(new System.ComponentModel.SortDescription("LocationPath.DisplayName", System.ComponentModel.ListSortDirection.Ascending));
                }
            });
        }

        private System.Predicate<object> Filter => (object item) => this.FilterPredicate(item);

        #region Add Button

        public System.Windows.Input.ICommand AddCommand { get; }

        private void AddCommandExecute()
        {
            new FavoriteLocationTreePickerOverlayVM(mInfo, ToolControlSystem.Enums.Permissions.FavoritesEditor
                , (ToolControlSystem.DisplayClasses.LocationTreeDisplay newFavorite) =>
                {
                    if (newFavorite == null)
                        return;

                    // A location already listed is not added twice. A local one only gets a
                    // message, an inherited one also becomes local, and both cases still count as
                    // a change.
                    FavoriteDisplay existingFavorite = mFavorites.FirstOrDefault(fav => fav.LocationPath.Id == newFavorite.Id);

                    if (existingFavorite != null)
                    {
                        string msg;
                        if (existingFavorite.IsLocal)
                        {
                            msg = ToolControlSystem.LocalizedText.GUIStrings.AlreadyExists;
                        }
                        else
                        {
                            existingFavorite.IsLocal = true;

                            msg = ToolControlSystem.LocalizedText.GUIStrings.FavoritesAddWithInheritance;
                        }

                        var newMsgDisp = new ToolControlGUI.Shared.MessageOverlayVM(msg, mInfo);
                        newMsgDisp.Launch();
                        OnChanged();
                        return;
                    }

                    FavoriteDisplay newFavDisp;
                    using (System.Data.Common.DbConnection connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        // A new favorite has no inheritance and is local; its path is read from
                        // the database here.
                        newFavDisp = new FavoriteDisplay(new ToolControlSystem.DisplayClasses.NameId(newFavorite.Id, new ToolControlDatabase.Update.LocationTreeDb(connection).GetLocationPath(newFavorite.Id)), null, true);
                    }

                    mFavorites.Add(newFavDisp);

                    OnChanged();
                }).Launch();
        }

        private bool AddCommandCanExecute() => mCanEditSelectedLocation;

        #endregion

        #region Delete button

        public System.Windows.Input.ICommand DeleteCommand { get; }

        private void DeleteCommandExecute(FavoriteDisplay favoriteDisplay)
        {
            // Clearing the local flag drops the row only if no other location supplies the
            // favorite. An inherited favorite stays, now shown as inherited only, and a message is
            // shown.
            favoriteDisplay.IsLocal = false;

            if (favoriteDisplay.InheritedFromLocations.Count == 0)
            {
                mFavorites.Remove(favoriteDisplay);
            }
            else
            {
                var newMsgDisp = new ToolControlGUI.Shared.MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.FavoritesDeleteWithInheritance, mInfo);
                newMsgDisp.Launch();
            }
            OnChanged();
        }

        protected bool DeleteCommandCanExecute(FavoriteDisplay favoriteDisplay)
        {
            // Only local favorites can be deleted, and only with edit permission for the selected
            // location; null gives false.
            if (favoriteDisplay?.IsLocal != true)
                return false;

            return mCanEditSelectedLocation;
        }

        #endregion

        #region Events

        /// <summary>
        /// Called after every add or delete, so GetUpdate returns the list and the view reapplies
        /// its filter.
        /// </summary>
        private void OnChanged()
        {
            mIsChanged = true;
            Changed?.Invoke();
            OnFilterRefresh();
        }

        protected override void OnFilterRefresh() =>
            ToolControlSystem.BaseThreadHelper.RefreshOnUIThread(FavoritesView);
        public event System.Action Changed;

        #endregion Events

        #region IObjectEditorSubUI implementation

        public event System.Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id, permissions);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // The new location's id and permissions are ignored; the panel is simply cleared and
            // hidden.
            Refresh(-1, null);
        }

        #endregion IObjectEditorSubUI implementation

        public class FavoriteDisplay
        {
            public FavoriteDisplay(ToolControlSystem.DisplayClasses.NameId locationPath, System.Collections.Generic.List<ToolControlSystem.DisplayClasses.NameId> inheritedFromLocations, bool isLocal)
            {
                LocationPath = locationPath;
                // A null list becomes empty, so DeleteCommandExecute can always read its Count.
                InheritedFromLocations = (inheritedFromLocations ?? new System.Collections.Generic.List<ToolControlSystem.DisplayClasses.NameId>(0));
                // Joined once here from each NameId's ToString, one per line, so later changes to
                // the list do not update it.
                InheritedFromDisplayString = string.Join(Environment.NewLine, InheritedFromLocations);
                IsLocal = isLocal;
            }

            public ToolControlSystem.DisplayClasses.NameId LocationPath { get; }
            public System.Collections.Generic.List<ToolControlSystem.DisplayClasses.NameId> InheritedFromLocations { get; }
            public string InheritedFromDisplayString { get; }

            /// <summary>
            /// The only mutable member: add and delete flip it in place without rebuilding the row.
            /// </summary>
            public bool IsLocal { get; set; }
        }
    }
}
