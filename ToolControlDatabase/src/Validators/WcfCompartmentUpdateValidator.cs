using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Validate a list of Compartment Updates.
    /// </summary>
    public static class WcfCompartmentUpdateValidator
    {
        /// <summary>
        /// Validates a list of Compartment Updates.
        /// </summary>
        /// <param name="updates">A list of Compartment Updates.</param>
        /// <returns>List of validation errors.</returns>
        public static List<ValidationError> Validate(this List<WcfCompartmentUpdate> updates)
        {
            // Each update is cast to WcfCompartment and validated with that validator, which
            // already cleans the strings before checking them.
            var errors = WcfCompartmentValidator.Validate(updates.ConvertAll(wcfCompartmentUpdate => (WcfCompartment)wcfCompartmentUpdate));
            // The second cleanup is applied to the same instances after validation has finished.
            foreach (var compartmentUpdate in updates)
            {
                compartmentUpdate.CleanUpStringProperties();
            }

            return errors;
        }
    }
}
