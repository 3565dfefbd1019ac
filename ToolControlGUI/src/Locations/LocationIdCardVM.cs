/*
 * Shows the header card for one location: its display name, its localized type as the subtitle,
 * and a picture chosen by location type. The location is read from the database by primary key,
 * handed in directly, or created as a new WcfLocation of a given type. Setting Location raises a
 * property change for it. The static switches map a LocationTypes value to an application resource
 * key.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	public class LocationIdCardVM : AbstractIdCard, ILocationChildEditor, IObjectEditorSubUI
	{

		private WcfLocation mLocation;
		public WcfLocation Location
		{
			get { return mLocation; }
			set { mLocation = value; OnPropertyChanged(nameof(Location)); }
		}

		public LocationIdCardVM(IDisplayManagerInfo info) : base(info)
		{ }

		public override string DisplayName => mLocation?.DisplayName;

		/// <summary>
		/// The LocationTypes converter turns the type into text for the current UI culture. With no
		/// location, the subtitle is empty rather than null.
		/// </summary>
		public override string SubName => mLocation == null ? string.Empty : TypeDescriptor.GetConverter(typeof(LocationTypes)).ConvertToString(null, CultureInfo.CurrentUICulture, mLocation?.LocationType);

		protected override ImageSource GetImage()
		{
			// FindResource throws if the key is missing, so every name returned by
			// GetLargeImageResourceName must exist as an application resource.
			if (Location != null)
			{
				string name = GetLargeImageResourceName(Location.LocationType);
				if (!string.IsNullOrEmpty(name))
				{
					return (ImageSource)System.Windows.Application.Current.FindResource(name);
				}
			}
			return null;
		}

		/// <summary>
		/// Unknown, Cart, organisation and work locations and tool crib sub-locations have no picture
		/// and give null; any type not listed throws, so new
		/// LocationTypes values must be added here and in the small-image switch.
		/// </summary>
		public static string GetLargeImageResourceName(LocationTypes locType)
		{
			switch (locType)
			{
				case LocationTypes.OpticalToolBox:
					return "Toolbox";
				case LocationTypes.RfidCabinet:
					return "Locker";
				case LocationTypes.Portal:
					return "Portal_Large";
				case LocationTypes.Aircraft:
					return "Airplane";
				case LocationTypes.ToolCrib:
					return "ToolCrib_Large";
				case LocationTypes.ToolKiosk:
					return "ToolKiosk_Large";
				case LocationTypes.Undefined:
				case LocationTypes.Cart:
				case LocationTypes.OrgLocation:
				case LocationTypes.WorkLocation:
				case LocationTypes.ToolCribSub:
					return null;
				default:
					throw new NotImplementedException(locType.ToString());
			}
		}
		/// <summary>
		/// Works like the large-image switch, except that Portal, ToolCrib and ToolKiosk map to
		/// their _Small keys. The null and throw cases match it.
		/// </summary>
		public static string GetSmallImageResourceName(LocationTypes locType)
		{
			switch (locType)
			{
				case LocationTypes.OpticalToolBox:
					return "Toolbox";
				case LocationTypes.RfidCabinet:
					return "Locker";
				case LocationTypes.Portal:
					return "Portal_Small";
				case LocationTypes.Aircraft:
					return "Airplane";
				case LocationTypes.ToolCrib:
					return "ToolCrib_Small";
				case LocationTypes.ToolKiosk:
					return "ToolKiosk_Small";
				case LocationTypes.Undefined:
				case LocationTypes.Cart:
				case LocationTypes.OrgLocation:
				case LocationTypes.WorkLocation:
				case LocationTypes.ToolCribSub:
					return null;
				default:
					throw new NotImplementedException(locType.ToString());
			}
		}

		/// <summary>
		/// The mini image reuses the large picture and does not use the small-image key.
		/// </summary>
		protected override ImageSource GetMiniImage() => GetImage();

		protected override void ChangeSelection(int id)
		{
			using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				// Location is replaced by what GetByPrimaryKey returns for id, and the connection
				// closes when the using block ends.
				var getter = new WcfLocationGetter(connection, null, null);
				Location = getter.GetByPrimaryKey(id);
			}
		}

		/// <summary>
		/// Takes an already loaded location without reading the database, then calls Refresh to
		/// update the card.
		/// </summary>
		public void ChangeSelection(WcfLocation location)
		{
			Location = location;
			Refresh();
		}

		protected override void CreateNew(int homeLocationId)
		{
			// The protected overload always starts a Cart, which has no picture, and ignores
			// homeLocationId.
			Location = new WcfLocation(LocationTypes.Cart);
		}

		// ILocationChildEditor
		public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
		{
			Location = new WcfLocation(type);
			Refresh();
		}
	}
}
