using System;

namespace ToolControlSystem.Enums
{
    public static class LocationGenericTypesHelper
    {
        /// <summary>
        /// Runs flagAction once for each single flag set in theType, in enum declaration order. A
        /// value of 0 runs it for nothing.
        /// </summary>
        public static void DoForAllActiveTypes(this LocationGenericTypes theType, Action<LocationGenericTypes> flagAction)
        {
            foreach (LocationGenericTypes flag in Enum.GetValues(typeof(LocationGenericTypes)))
            {
                // All and any zero-valued member would match HasFlag on every value, so both are
                // skipped.
                if(flag == LocationGenericTypes.All || (int)flag == 0)
                {
                    continue; // 'All' and 'None' are not truly single flagged values.
                }

                if (theType.HasFlag(flag)) // Only includes flags that are actually in the value being extended.
                {
                    flagAction(flag);
                }
            }
        }

        /// <summary>
        /// Clears every bit of otherTypes; for example, bits 0b0111 with others 0b0010 give 0b0101.
        /// </summary>
        public static LocationGenericTypes TypesNotIn(this LocationGenericTypes theTypes, LocationGenericTypes otherTypes)
        {
            return theTypes & (~otherTypes);
        }

        /// <summary>
        /// Unlike DoForAllActiveTypes, this visits every single flag whatever value is at hand.
        /// </summary>
        public static void IterateAllFlags(Action<LocationGenericTypes> action)
        {
            foreach (LocationGenericTypes flag in Enum.GetValues(typeof(LocationGenericTypes)))
            {
                if (flag == LocationGenericTypes.All || (int)flag == 0)
                {
                    continue; // 'All' and 'None' are not truly single flagged values.
                }

                action(flag);
            }
        }
    }
}
