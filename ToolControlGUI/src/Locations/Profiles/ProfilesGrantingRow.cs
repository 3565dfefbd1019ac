using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// One grid row for a profile, holding one flag per profile column in the same order as the
    /// columns were added.
    /// </summary>
    public class ProfilesGrantingRow
    {
        public ProfilesGrantingRow(WcfProfile profile)
        {
            DisplayName = profile.Name;
            Id = profile.Id;
            Protected = profile.Protected;
        }

        /// <summary>
        /// columns as which are granting profiles are associated with columns as which profiles can be granted.
        /// So EnabledGrantings[0]==true means that the first profile column can grant the permissions of profile with Id=this row's Id
        /// </summary>
        public List<bool> EnabledGrantings { get; } = new List<bool>();
        public string DisplayName { get; }
        public int Id { get; }
        public bool Protected { get; }

        /// <summary>
        /// The indexer is the binding target "[i]" of the cell checkboxes in column i.
        /// </summary>
        public bool this[int key]
        {
            get
            {
                return EnabledGrantings[key];
            }
            set
            {
                EnabledGrantings[key] = value;
            }
        }

        /// <summary>
        /// Must be called when adding grating profile columns
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="grantingList"></param>
        public void AddProfileColumn(WcfProfile profile, List<WcfProfileGranting> grantingList)
        {
            // The flag is true only when the list holds a pair with this column's profile as
            // granter and this row's profile as target.
            bool containsCombination = grantingList.Any(pg =>
                pg.GrantingProfileId == profile.Id &&
                pg.TargetProfileId == Id
            );
            EnabledGrantings.Add(containsCombination);
        }

        public bool CanBeGrantedByProfileColumnIndex(int colIndex)
        {
            return EnabledGrantings[colIndex];
        }
    }
}
