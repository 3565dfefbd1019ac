/*
 * Returns the tool's own tag, or the master tool's when null.
 */
namespace ToolControlSystem.Wcf
{
	public static class WcfToolExtensions
	{
		public static string GetTag(this WcfTool tool, WcfMasterTool masterTool)
		{
			return tool.Tag ?? masterTool.Tag;
		}
	}
}
