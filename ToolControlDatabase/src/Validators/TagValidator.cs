/*
 * Builds the validation error for a tag that already exists, naming what the tag is linked to.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
	public static class TagValidator
	{
    public const int MAX_TAG_LENGTH = 256; 

    public static ValidationError BuildTagCollisionError(WcfTag existingTag, int itemId)
    {
      // Links are tested in a fixed order: tool, location, master tool, then tracking. A tag with
      // several links reports only the first, and one with none falls back to a plain not-unique
      // error.
      if (existingTag.ToolId is not null)
        return new ValidationError(itemId, TagCollisionTypes.Tool, existingTag.ToolId.Value, existingTag.Tag);
      
      if (existingTag.LocationId is not null)
        return new ValidationError(itemId, TagCollisionTypes.Location, existingTag.LocationId.Value, existingTag.Tag);
      
      if (existingTag.MasterToolID is not null)
        return new ValidationError(itemId, TagCollisionTypes.MasterTool, existingTag.MasterToolID.Value, existingTag.Tag);
      
      if (existingTag.TrackingID is not null)
        return new ValidationError(itemId, TagCollisionTypes.Tracking, existingTag.TrackingID.Value, existingTag.Tag);

      return new ValidationError(itemId, ValidationErrorTypes.NotUnique,
        FieldTypes.Tag, existingTag.Tag, "existing tag with no links");
    }
	}
}
