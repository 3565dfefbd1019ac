/*
 * Extension methods that classify each IssueBehavior value against five yes/no rules: durable,
 * user-selectable, swappable for a tool instance, allowed in an optical toolbox pocket, and
 * allowed as a tool child. Every method lists all five known values explicitly and throws
 * NotImplementedException for anything else. Adding an enum member therefore makes every one of
 * these methods throw for it until a case is added to each switch.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class IssueBehaviorHelper
    {
        /// <summary>
        /// Device is durable here, yet IsUserSelectable and ValidToolChild both reject it, so
        /// durability alone does not decide what a user may pick.
        /// </summary>
        public static bool IsDurable(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Device:
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                    return true;

                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Consumable:
                    return false;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Device is the only known value a user cannot choose; for example, Kit returns true and
        /// Device returns false.
        /// </summary>
        public static bool IsUserSelectable(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                case IssueBehavior.Consumable:
                    return true;

                case IssueBehavior.Device:
                    return false;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only Durable and Consumable pass. The result table is identical to
        /// ValidInOpticalToolboxPocket, but the two switches are separate, so a change to one is
        /// not carried into the other.
        /// </summary>
        public static bool ValidToSwapForToolInstance(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Consumable:
                    return true;

                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Kit:
                case IssueBehavior.Device:
                    return false;

                default:
                    break;
            }

            throw new NotImplementedException();
        }

        public static bool ValidInOpticalToolboxPocket(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Consumable:
                    return true;

                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Kit:
                case IssueBehavior.Device:
                    return false;

                default:
                    break;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Every known value except Device may be a child; unlike the swap and pocket checks, Kit
        /// and ReturnableConsumable are accepted here.
        /// </summary>
        public static bool ValidToolChild(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Kit:
                    return true;

                case IssueBehavior.Device:
                    return false;

                default:
                    break;
            }

            throw new NotImplementedException();
        }
    }
}
