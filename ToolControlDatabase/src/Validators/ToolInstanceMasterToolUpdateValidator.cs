/*
 * Checks whether a tool instance may be moved to a different master tool. It loads the tool, its
 * current master tool and the proposed one. If the proposed one is missing it reports only
 * NotFound; otherwise it runs every check and collects all failures. Both master tools must have
 * an issue behavior that allows swapping, and neither the tool nor the new master tool may be
 * deactivated. A kit tool that still has child tools may not move to a non-kit master tool.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
	public static class ToolInstanceMasterToolUpdateValidator
	{
     public static List<ValidationError> Validate(int toolId, int newMasterToolId, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
    {
      var validationErrors = new List<ValidationError>();

      var existingWcfTool = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolId);

      var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);

      var existingWcfMasterTool = masterToolGetter.GetByPrimaryKey(existingWcfTool.MasterToolID);

      var newWcfMasterTool = masterToolGetter.GetByPrimaryKey(newMasterToolId);

      if (newWcfMasterTool is not null)
      {
        if (newWcfMasterTool.Deactivated)
        {
          validationErrors.Add(new ValidationError(newWcfMasterTool.Id,
            ValidationErrorTypes.Invalid,
            FieldTypes.MasterToolId, GUIStrings.Deactivated));
        }

        if (existingWcfTool.Deactivated)
        {
          validationErrors.Add(new ValidationError(existingWcfTool.ID,
            ValidationErrorTypes.Invalid,
            FieldTypes.Tag, GUIStrings.Deactivated));
        }

        // Each side is checked separately, and each error carries its own master tool id and shows
        // both behaviors as old => new.
        if (!existingWcfMasterTool.IssueBehavior.ValidToSwapForToolInstance())
        {
          validationErrors.Add(new ValidationError(existingWcfMasterTool.Id, ValidationErrorTypes.Invalid, FieldTypes.IssueBehavior, string.Format("{0} => {1}", existingWcfMasterTool.IssueBehavior, newWcfMasterTool.IssueBehavior)));
        }

        if (!newWcfMasterTool.IssueBehavior.ValidToSwapForToolInstance())
        {
          validationErrors.Add(new ValidationError(newWcfMasterTool.Id, ValidationErrorTypes.Invalid, FieldTypes.IssueBehavior, string.Format("{0} => {1}", existingWcfMasterTool.IssueBehavior, newWcfMasterTool.IssueBehavior)));
        }

        // Leaving kit behavior is allowed only when no tools are registered as children of this
        // tool; for example, a single child tool blocks the change.
        if (existingWcfMasterTool.IssueBehavior == IssueBehavior.Kit && newWcfMasterTool.IssueBehavior != IssueBehavior.Kit)
        {
          var childToolCount = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(existingWcfTool.ID).Count();
          if (childToolCount > 0)
          {
            validationErrors.Add(new ValidationError(newWcfMasterTool.Id, ValidationErrorTypes.Invalid, FieldTypes.IssueBehavior, newWcfMasterTool.IssueBehavior.ToString(), GUIStrings.ToolsInThisKit));
          }
        }
      }
      else
      {
        validationErrors.Add(new ValidationError(newMasterToolId, ValidationErrorTypes.NotFound, FieldTypes.MasterToolId, newMasterToolId.ToString()));
      }

      return validationErrors;
    }
	}
}
