/*
 * Defines four named condition values, implicitly numbered 0 through 3 in declaration order.
 */
namespace ToolControlSystem.Enums
{
    public enum KitToolConditions
    {
        NeedsInstance,
        OK,
        BelowMinQuantity,
        Orphan
    }
}
