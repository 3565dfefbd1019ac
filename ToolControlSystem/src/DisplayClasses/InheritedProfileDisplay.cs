/*
 * Pairs an inherited item with its grantor, each held as a NameId, and records whether the grantor
 * is a group.
 */
namespace ToolControlSystem.DisplayClasses
{
    public class InheritedProfileDisplay
    {
        public InheritedProfileDisplay(int inheritedId, string inheritedName, int grantorId, string grantorName, bool grantorIsGroup)
        {
            Inherited = new NameId(inheritedId, inheritedName);
            Grantor = new NameId(grantorId, grantorName);
            GrantorIsGroup = grantorIsGroup;
        }

        public NameId Inherited { get; }
        public NameId Grantor { get; }
        public bool GrantorIsGroup { get; }

        /// <summary>
        /// Gives the inherited name, then the grantor in parentheses: "Drills" granted by "Team A"
        /// gives "Drills (Team A)".
        /// </summary>
        public override string ToString()
        {
            return Inherited.DisplayName + " (" + Grantor.DisplayName + ")";
        }
    }
}
