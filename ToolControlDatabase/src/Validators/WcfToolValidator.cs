/*
 * Validates a WcfTool before it is saved, collecting a ValidationError for each failed check
 * instead of stopping at the first one. Validate cleans up string properties, then runs the tag,
 * color tag, quantity and customer ID checks in turn; each check is also public and reports its
 * error through an out parameter. The tag, color tag and customer ID checks look up whether
 * another tool already holds the same value, and on a service database such a clash is accepted
 * when the other tool is at the same device location.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolValidator
    {
        public static List<ValidationError> Validate(this WcfTool item, DbConnection dbConnection, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();

            // Runs before the checks so the tag and customer ID lookups use the cleaned values.
            item.CleanUpStringProperties();

            if (!ValidateTag(item.Tag, item.ID, item.DeviceLocationID, dbConnection, isServiceDb, out var tagValidationError))
            {
                errors.Add(tagValidationError);
            }

            if (!ValidateColorTag(item.ColorTag, item.ID, item.DeviceLocationID, dbConnection, isServiceDb, out var colorTagValidationError))
            {
                errors.Add(colorTagValidationError);
            }

            // The master tool's issue behavior decides how quantity is checked; if no master tool
            // is found, Durable is assumed, which skips the quantity rules.
            var mt = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(item.MasterToolID);
            if (!ValidateQuantity(mt?.IssueBehavior ?? IssueBehavior.Durable, item.Quantity, item.ID, out var quantityValidationError))
            {
                errors.Add(quantityValidationError);
            }

            if (!ValidateCustomerId(item, dbConnection, isServiceDb, out var customerIdValidationError))
            {
                errors.Add(customerIdValidationError);
            }

            return errors;
        }

        public static bool ValidateTag(string newTag, int toolId, int deviceLocationId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            error = null;
            // A null tag is accepted without any lookup.
            if (newTag != null)
            {
                if (newTag.Length > 256)
                {
                    error = new ValidationError(toolId, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.Tag, newTag, $"< {256}");
                    return false;
                }

                var collidingTag = new TagDb(dbConnection).GetByTag(newTag);
                // A tag already held by this same tool is not a collision, so re-saving a tool
                // with its own tag passes; a tag record with no tool ID does count, since null
                // differs from any toolId.
                if (collidingTag is not null && collidingTag.ToolId != toolId)
                {
                    // If this is locally on the service db, check if the tag is attached to a tool at this location
                    if (isServiceDb && collidingTag.ToolId.HasValue)
                    {
                        var collidingTool = new WcfToolGetter(dbConnection).GetByPrimaryKey(collidingTag.ToolId.Value);
                        if (collidingTool.DeviceLocationID == deviceLocationId)
                        {
                            return true;
                        }
                    }

                    error = TagValidator.BuildTagCollisionError(collidingTag, toolId);
                    return false;
                }
            }

            return true;
        }

        public static bool ValidateColorTagValueOnly(int colorTag, int toolId, out ValidationError error)
        {
            error = null;
            // Upper-case hex without padding, so only values from 0x1000000 to 0xFFFFFFF give
            // seven digits, and a negative value prints as eight digits and fails. For example
            // 0x1212121 gives "1212121", which passes every rule below.
            var stringVal = colorTag.ToString("X");
            if (stringVal.Length != 7)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.Invalid, FieldTypes.ColorIdTag, stringVal, null);
                return false;
            }

            if (stringVal[0] == '4' || stringVal[stringVal.Length - 1] == '3')
            {
                error = new ValidationError(toolId, ValidationErrorTypes.Invalid, FieldTypes.ColorIdTag, stringVal, null);
                return false;
            }

            // Rejects any two equal neighboring digits, so "1223456" fails at the "22".
            for (int i = 0; i < stringVal.Length - 1; i++)
            {
                if (stringVal[i] == stringVal[i + 1])
                {
                    error = new ValidationError(toolId, ValidationErrorTypes.Invalid, FieldTypes.ColorIdTag, stringVal, null);
                    return false;
                }
            }

            return true;
        }

        public static bool ValidateColorTag(int? colorTag, int toolId, int deviceLocationId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            error = null;
            if (colorTag is not null)
            {
                // Value rules run first, so an invalid value never reaches the database lookup.
                if (!ValidateColorTagValueOnly(colorTag.Value, toolId, out error))
                {
                    return false;
                }

                // Check if this colortag is already assigned
                var collidingId = new ToolsDb(dbConnection, isServiceDb).GetToolIdFromColorTag(colorTag.Value);
                // A color tag already assigned to this same tool is not a collision.
                if (collidingId.HasValue && collidingId.Value != toolId)
                {
                    // If this is locally on the service db, check if the colorTag is attached to a tool at this location
                    if (isServiceDb)
                    {
                        var collidingTool = new WcfToolGetter(dbConnection).GetByPrimaryKey(collidingId.Value);
                        if (collidingTool.DeviceLocationID == deviceLocationId)
                        {
                            return true;
                        }
                    }

                    // Reports the colliding tool's ID and the color tag in hex.
                    error = new ValidationError(toolId, FieldTypes.ColorIdTag, collidingId.Value, colorTag.Value.ToString("X"), null);
                    return false;
                }
            }

            return true;
        }

        public static bool ValidateQuantity(IssueBehavior issueBehavior, decimal quantity, int toolId, out ValidationError error)
        {
            error = null;
            // Durable items skip every quantity rule, so any quantity passes for them.
            if (issueBehavior == IssueBehavior.Durable)
            {
                return true;
            }

            // Zero passes this check; only negative quantities fail.
            if (quantity < 0)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.Invalid, FieldTypes.Quantity, quantity.ToString(), $"> 0");
                return false;
            }

            // Consumable quantities must be whole: 3.0 passes, 2.5 fails because 2.5 % 1 is 0.5.
            // Other non-durable behaviors only need a non-negative quantity.
            if (issueBehavior == IssueBehavior.Consumable && quantity % 1m != 0)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.Quantity, quantity.ToString(), null);
                return false;
            }

            return true;
        }

        public static bool ValidateCustomerId(WcfTool item, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            error = null;
            if (item.CustomerID != null)
            {
                var collidingTool = new WcfToolGetter(dbConnection).GetByCustomerId(item.CustomerID);
                // A customer ID found on this same tool is not a clash.
                if (collidingTool is not null && collidingTool.ID != item.ID)
                {
                    // check if the colliding tool is at the same device location
                    if (isServiceDb && collidingTool.DeviceLocationID == item.DeviceLocationID)
                    {
                        return true;
                    }

                    error = new ValidationError(item.ID, FieldTypes.CustomerId, collidingTool.ID, item.CustomerID, null);
                    return false;
                }
            }

            return true;
        }
    }
}
