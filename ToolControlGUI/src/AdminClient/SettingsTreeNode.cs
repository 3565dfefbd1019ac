/*
 * Builds the nodes of the settings tree shown through the screen-object selector. A node created
 * with only a name is a group that cannot be selected. A node created with a factory can be
 * selected and builds its editor the first time DetailsControlVM is read. Deselecting a node
 * disposes that editor, so each new selection gets a fresh one.
 */
using Common;
using System;
using System.Collections.Generic;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class SettingsTreeNode : NotifyPropertyChangedBase, IScreenObject
    {
        public SettingsTreeNode(string name, SettingsTreeNode parent) : this(name, false, null, parent)
        {
        }

        public SettingsTreeNode(string name, Func<AbstractMainEditorVM> detailsVM, SettingsTreeNode parent) : this(name, true, detailsVM, parent)
        {
        }

        private SettingsTreeNode(string name, bool selectable, Func<AbstractMainEditorVM> detailsVM, SettingsTreeNode parent)
        {
            DisplayName = name;
            Selectable = selectable;
            mConstructor = detailsVM;
            Children = new List<SettingsTreeNode>();
            Parent = parent;
        }

        public string DisplayName { get; }

        /// <summary>
        /// Every node reports the same fixed id, so a lookup by id cannot tell nodes apart.
        /// </summary>
        public int Id { get => -2; }

        /// <summary>
        /// Settings nodes never count as deactivated.
        /// </summary>
        public bool Deactivated { get => false; }

        public bool Selectable { get; }

        public AbstractMainEditorVM DetailsControlVM
        {
            get
            {
                if (!Selectable)
                {
                    return null;
                }

                // Built once per selection; later reads reuse it until a deselection disposes it.
                mDetailsControlVM ??= mConstructor.Invoke();
                return mDetailsControlVM;
            }
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (mIsSelected != value)
                {
                    if (!value && mDetailsControlVM != null)
                    {
                        mDetailsControlVM.Dispose();
                        mDetailsControlVM = null;
                    }

                    mIsSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                if (mIsExpanded != value)
                {
                    mIsExpanded = value;
                    OnPropertyChanged();
                }
                // Expansion climbs to the root even when this node's value did not change, so
                // expanding a deep node opens all of its ancestors.
                if (mIsExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }

        public List<SettingsTreeNode> Children { get; set; }
        public SettingsTreeNode Parent { get; }

        private Func<AbstractMainEditorVM> mConstructor;
        private AbstractMainEditorVM mDetailsControlVM;

        private bool mIsSelected;
        private bool mIsExpanded;
    }
}
