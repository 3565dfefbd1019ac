/*
 * Describes a cabinet layout as a list of rectangular module items placed on frames 4 units wide
 * and 24 high, plus a controller IP address, and checks that layout for consistency. The defaults
 * constructor builds a three-frame layout by feeding items to AddItemToList. AddItemToList keeps a
 * running cursor and address counter across calls, so the order of those calls fixes each item's
 * position and address. Validate first checks each FxModuleItem on its own, and only if all pass
 * does it check pairwise overlap and item counts. The extension methods map each item type to the
 * capabilities that callers query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    public class FxSetupInfo
    {
        /// <summary>
        /// Grid size of one frame. AddItemToList wraps rows and moves to the next frame using these
        /// values, while FxModuleItem.Validate hard-codes the same height of 24.
        /// </summary>
        public const int FX_FRAME_RACK_WIDTH = 4;
        public const int FX_FRAME_RACK_HEIGHT = 24;

        public const string DEFAULT_CBI_IP_ADDRESS = "192.168.255.3";

        /// <summary>
        /// Placement cursor and next latch address, used only while the defaults constructor lays
        /// out items; addresses start at 1.
        /// </summary>
        private int mCurrentXCoord = 0;
        private int mCurrentYCoord = 0;
        private int mCurrentAddress = 1;

        public FxSetupInfo()
        {
        }

        /// <summary>
        /// Places one item at the cursor and advances it. X moves right by the width; a row whose X
        /// reaches a multiple of 4 wraps X back to the frame's left column and moves Y down by the
        /// height of the item that completed the row; Y reaching 24 starts the next frame to the
        /// right. Items in one row should therefore share a height, and frames must start at
        /// multiples of 4. Example: four 1x12 doors at X 0 to 3 wrap the cursor to (0,12); a 4x12
        /// door there reaches Y 24, so the cursor jumps to (4,0).
        /// </summary>
        private void AddItemToList(List<FxModuleItem> moduleList, FxModuleItemTypes itemType, int width, int height)
        {
            // Addresses only assigned sequentially for items with an addressable latch.
            var address = itemType.HasAddressableLatch() ? mCurrentAddress++ : -1;

            moduleList.Add(new FxModuleItem(itemType, mCurrentXCoord, mCurrentYCoord, width, height, address));

            // Do not increment X,Y if the current item is a frame.
            if (itemType == FxModuleItemTypes.Frame)
            {
                // A frame is placed at the cursor without moving it, so the items that follow fill
                // it from its top-left corner.
                return;
            }

            // Move X to the right by the item's width.
            mCurrentXCoord += width;

            // A completed row moves X back to the leftmost column of the current frame and Y down.
            if (mCurrentXCoord % FX_FRAME_RACK_WIDTH == 0)
            {
                // Subtracting the frame width rather than zeroing keeps X inside the current
                // frame, e.g. X 8 becomes 4 in the second frame.
                mCurrentXCoord -= FX_FRAME_RACK_WIDTH;
                mCurrentYCoord += height;
            }

            // If Y is at the bottom of the frame or beyond, reset Y and move X to the next frame.
            if (mCurrentYCoord >= FX_FRAME_RACK_HEIGHT)
            {
                mCurrentYCoord = 0;

                // Move X to the next frame.
                mCurrentXCoord += FX_FRAME_RACK_WIDTH;
            }
        }

        /// <summary>
        /// With useDefaults false, CbiIpAddress and ModuleItems stay null. Otherwise this builds
        /// frames at X 0, 4 and 8 whose latched items receive addresses 1 to 26 in call order,
        /// which gives Validate a maximum width of 12.
        /// </summary>
        public FxSetupInfo(bool useDefaults)
        {
            if (!useDefaults)
            {
                return;
            }

            CbiIpAddress = DEFAULT_CBI_IP_ADDRESS;

            ModuleItems = new List<FxModuleItem>();

            // Frame 1.
            AddItemToList(ModuleItems, FxModuleItemTypes.Frame, 4, FX_FRAME_RACK_HEIGHT);

            // Four 1x12 doors fill the top half of frame 1 (addresses 1 to 4); the 4x12 door below
            // them takes address 5 and completes the frame.
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 12);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 12);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 12);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 12);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 4, 12);

            // Frame 2.
            AddItemToList(ModuleItems, FxModuleItemTypes.Frame, 4, FX_FRAME_RACK_HEIGHT);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);

            // The first two 2x2 doors complete the row at Y 2; the third starts a new row at Y 4,
            // which the two 1x2 doors after it complete.
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 2);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);

            // Control modules have no addressable latch, so they get address -1 and consume no
            // address; the three stack at Y 6, 10 and 14.
            AddItemToList(ModuleItems, FxModuleItemTypes.ControlModule, 4, 4);

            AddItemToList(ModuleItems, FxModuleItemTypes.ControlModule, 4, 4);
            AddItemToList(ModuleItems, FxModuleItemTypes.ControlModule, 4, 2);

            AddItemToList(ModuleItems, FxModuleItemTypes.BagTagDrawer, 4, 2);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);

            // The two 2x4 doors at Y 20 reach the frame bottom, which moves the cursor to frame 3
            // at (8,0).
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 4);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 2, 4);

            // Frame 3.
            AddItemToList(ModuleItems, FxModuleItemTypes.Frame, 4, FX_FRAME_RACK_HEIGHT);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 3, 4);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 4);

            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 3, 2);
            AddItemToList(ModuleItems, FxModuleItemTypes.Door, 1, 2);

            // One drop-off chute and one pick-up chute, matching the count rules in Validate; the
            // pick-up chute ends at Y 24.
            AddItemToList(ModuleItems, FxModuleItemTypes.ChuteDropOffDoor, 4, 6);
            AddItemToList(ModuleItems, FxModuleItemTypes.ChutePickupDoor, 4, 12);
        }

        public List<FxModuleItem> ModuleItems { get; set; }

        public string CbiIpAddress { get; set; }

        /// <summary>
        /// Returns the live list itself. When ModuleItems is null this returns null, and the LINQ
        /// calls in GetModuleItem and FilterModuleItemsByType then throw ArgumentNullException.
        /// </summary>
        public IEnumerable<FxModuleItem> GetListOfModuleItems()
        {
            return ModuleItems;
        }

        /// <summary>
        /// Returns the first item with the given address, or null. Every non-latched item has
        /// address -1, so asking for -1 returns the first of those, which in the default layout is
        /// the first frame.
        /// </summary>
        public FxModuleItem GetModuleItem(int address)
        {
            return GetListOfModuleItems().FirstOrDefault(item => item.Address == address);
        }

        public IEnumerable<FxModuleItem> FilterModuleItemsByType(FxModuleItemTypes type)
        {
            return GetListOfModuleItems().Where(item => item.ItemType == type);
        }

        /// <summary>
        /// Multi-line log text: a header line, the IP line, then all items on one line joined by
        /// commas. The item line is omitted when ModuleItems is null.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.AppendLine(nameof(FxSetupInfo));

            info.AppendLine(nameof(CbiIpAddress) + ": " + CbiIpAddress);

            if (ModuleItems != null)
            {
                info.AppendLine(nameof(ModuleItems) + ": " + string.Join(", ", ModuleItems.Select(i => i.LogInfo())));
            }

            return info.ToString();
        }

        /// <summary>
        /// Returns every problem found instead of throwing. All errors carry item ID -1, and their
        /// Details text tells which check failed. A null setup or a null module list ends the
        /// checks at once.
        /// </summary>
        public static List<ValidationError> Validate(FxSetupInfo setupInfo)
        {
            var errors = new List<ValidationError>();

            if (setupInfo == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember,nameof(FxSetupInfo), null));
                return errors;
            }

            // The address must parse and must start with the literal prefix. A null address fails
            // TryParse, so StartsWith is never reached on null.
            if (!IPAddress.TryParse(setupInfo.CbiIpAddress, out _) || !setupInfo.CbiIpAddress.StartsWith("192.168"))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, setupInfo.CbiIpAddress, nameof(setupInfo.CbiIpAddress)));
            }

            var modules = setupInfo.ModuleItems;

            if (modules == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, nameof(FxSetupInfo.ModuleItems), null));
                return errors;
            }

            // Layout width is the right edge of the rightmost frame, 12 for the defaults. With no
            // frames it is 0, so every item fails its bounds check.
            var maxWidth = modules.Where(i => i.ItemType == FxModuleItemTypes.Frame).Select(i => i.X + i.Width).DefaultIfEmpty(0).Max();

            foreach (var item in modules)
            {
                errors.AddRange(item.Validate(maxWidth));
            }

            // Overlap and count checks run only when every item passed its own checks, so they
            // only see in-bounds items of known types.
            if (errors.Count > 0)
            {
                return errors;
            }

            // Compares each pair once. After the first overlap found for item i the inner loop
            // stops, so each item reports at most one overlap with a later item.
            for (var i = 0; i < modules.Count; i++)
            {
                for (var j = i+1; j < modules.Count; j++)
                {
                    if (modules[i].Overlap(modules[j]))
                    {
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, "overlap", $"{modules[i].LogInfo()}\n{modules[j].LogInfo()}"));
                        break;
                    }
                }
            }

            // At most one drop-off chute, exactly as many pick-up chutes as drop-off chutes, and
            // one to three frames; each broken rule adds its own error.
            var dropChuteCount = modules.Count(i => i.ItemType == FxModuleItemTypes.ChuteDropOffDoor);
            var pickUpChuteCount = modules.Count(i => i.ItemType == FxModuleItemTypes.ChutePickupDoor);
            var frameCount = modules.Count(i => i.ItemType == FxModuleItemTypes.Frame);

            if (dropChuteCount > 1)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, dropChuteCount.ToString(), "Drop Chute Count"));
            }

            if (dropChuteCount != pickUpChuteCount)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, pickUpChuteCount.ToString(), "Drop Chute Pick Up Count"));
            }

            if (frameCount < 1 || frameCount > 3)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, frameCount.ToString(), "Frame Count"));
            }

            return errors;
        }
    }

    /// <summary>
    /// Immutable rectangle in grid units with a type and a latch address (-1 when the type has
    /// none). It checks its own bounds and address and tests overlap with another item.
    /// </summary>
    public class FxModuleItem
    {
        public FxModuleItem(FxModuleItemTypes itemType, int x, int y, int width, int height, int address)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Address = address;
            ItemType = itemType;
        }

        private FxModuleItem() { }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }
        public int Address { get; }

        /// <summary>
        /// Expected types: Door, Drawer, Chute, Tool Control Module, Empty Space, or Frame.
        /// </summary>
        public FxModuleItemTypes ItemType { get; }

        public string LogInfo() => $"{ItemType}{(Address == -1 ? string.Empty : $" #{Address}")} @{X},{Y} <{Width} x {Height}>";

        /// <summary>
        /// Frames are compared only with frames and other items only with other items, so an item
        /// lying inside its frame is not an overlap. Edges are inclusive cells, so items that only
        /// touch do not overlap: a 1-wide item at X 0 has right edge 0, which is below the other
        /// item's X of 1.
        /// </summary>
        public bool Overlap(FxModuleItem other)
        {
            if (ItemType == FxModuleItemTypes.Frame ^ other.ItemType == FxModuleItemTypes.Frame)
            {
                return false;
            }

            var this_edgeRight = X + Width - 1;
            var this_edgeBottom = Y + Height - 1;
            var other_edgeRight = other.X + other.Width - 1;
            var other_edgeBottom =  other.Y + other.Height - 1;

            return other_edgeRight >= X && other.X <= this_edgeRight &&
                   other_edgeBottom >= Y && other.Y <= this_edgeBottom;
        }

        /// <summary>
        /// Checks bounds against the layout width and the 24-high frame, then the type, then the
        /// address.
        /// </summary>
        public List<ValidationError> Validate(int maxWidth)
        {
            var errors = new List<ValidationError>();

            // 4-wide 24-high frames.
            if (X < 0 || Y < 0 || Width < 1 || X + Width > maxWidth || Height < 1 || Y + Height > 24)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, $"{X}, {Y} <{Width} x {Height}>", "out of bounds"));
            }

            // An undefined type returns at once, because HasAddressableLatch would throw
            // NotImplementedException for it.
            if (!Enum.IsDefined(typeof(FxModuleItemTypes), ItemType))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, ItemType.ToString(), nameof(FxModuleItemTypes)));
                return errors;
            }

            // Latched types need an address within the compartment number range. Other types must
            // not have a positive address, so -1 and 0 pass.
            var requiresAddress = ItemType.HasAddressableLatch();
            if ((requiresAddress && (Address < WcfCompartment.COMPARTMENT_NUMBER_MIN || Address > WcfCompartment.COMPARTMENT_NUMBER_MAX))
                || (!requiresAddress && Address > 0))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, Address.ToString(), $"{ItemType}: {Address}"));
            }

            return errors;
        }
    }

    /// <summary>
    /// Per-type capability tables. Every method lists the same eight types and throws
    /// NotImplementedException for any other value, so a type not listed must be added to each
    /// switch.
    /// </summary>
    public static class FxSetupInfoExtensionMethods
    {
        /// <summary>
        /// Decides which items get a sequential address in AddItemToList and which must have one in
        /// FxModuleItem.Validate.
        /// </summary>
        public static bool HasAddressableLatch(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Returns a localized label only for the bag-tag drawer and the two chutes; plain doors,
        /// drawers and structural items return null.
        /// </summary>
        public static string Description(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.BagTagDrawer:
                    return LocalizedText.GUIStrings.DropOffTagDrawerLabel;

                case FxModuleItemTypes.ChuteDropOffDoor:
                    return $"{LocalizedText.GUIStrings.ChuteLabel} - {LocalizedText.GUIStrings.DropOffLabel}";

                case FxModuleItemTypes.ChutePickupDoor:
                    return $"{LocalizedText.GUIStrings.ChuteLabel} - {LocalizedText.GUIStrings.PickUpLabel}";

                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return null;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        public static bool IsDropOffCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        public static bool IsDeliveryCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        public static bool IsBagTagCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.BagTagDrawer:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        public static bool SupportsInventoryMode(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Same five types as HasAddressableLatch.
        /// </summary>
        public static bool SupportsDropOffMode(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Unlike the addressable set, this excludes the drop-off chute and the bag-tag drawer
        /// while including the pick-up chute.
        /// </summary>
        public static bool HasDatabaseCompartmentEntry(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }

        public static bool SupportsModeToggle(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                    return true;

                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;

                default:
                    throw new NotImplementedException(itemType.ToString());
            }
        }
    }
}
