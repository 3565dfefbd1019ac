/*
 * Walks a list of compartments, cleaning each one's strings and checking two rules. Only inventory
 * compartments may reference a tool, and the compartment number must lie between the
 * WcfCompartment minimum and maximum constants. Errors from all compartments are gathered into one
 * list, keyed by compartment ID.
 */
using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Validate an <see cref="WcfCompartment"/> object.
    /// </summary>
    public static class WcfCompartmentValidator
    {
        /// <summary>
        /// Validates a WcfCompartment object.
        /// </summary>
        /// <param name="updates">The WcfCompartments to validate.</param>
        /// <returns><see cref="List{ValidationError}"/> of validation errors.</returns>
        public static List<ValidationError> Validate(this List<WcfCompartment> updates)
        {
            var errors = new List<ValidationError>();
            // An empty list yields no errors, and a compartment that fails both rules contributes
            // two errors.
            foreach (var compartment in updates)
            {
                compartment.CleanUpStringProperties();
                // A non-inventory compartment with a null ToolID passes, as does an inventory
                // compartment with or without a tool.
                if (compartment.Type != CompartmentTypes.Inventory &&
                    compartment.ToolID != null)
                {
                    errors.Add(new ValidationError(
                        compartment.ID,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.ToolId,
                        compartment.ToolID.Value.ToString(),
                        $"Compartment type {compartment.Type} cannot be associated with tool"));
                }

                // Both bounds are inclusive.
                if (compartment.CompartmentNumber < WcfCompartment.COMPARTMENT_NUMBER_MIN
                    || compartment.CompartmentNumber > WcfCompartment.COMPARTMENT_NUMBER_MAX)
                {
                    errors.Add(new ValidationError(
                        compartment.ID,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.CompartmentNumber,
                        compartment.CompartmentNumber.ToString(),
                        "Valid compartment numbers include 1 to 127"));
                }
            }

            return errors;
        }
    }
}
