// Stand-in for the report renderer's style sheet library (DDCssLib): the stand-in renderer applies
// no styles, so a rule keeps nothing.
namespace DDCssLib
{
    public class StyleSheetRule
    {
        public StyleSheetRule(string style, string name, string parent = null)
        {
        }
    }
}
