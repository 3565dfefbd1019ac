/*
 * Carries one tool record across a data contract: identity, master and default tool ids, home and
 * device locations, optional pocket and parent, and customer-facing strings, quantity and tags.
 * Nine of the sixteen properties raise change notifications through the base class, and only when
 * the new value differs, so reassigning an equal value is silent. ID, Deactivated, MasterToolID,
 * DefaultToolID, DeviceLocationID, PocketID and ParentToolID are plain auto-properties that notify
 * nothing. Four public constructors build a full record, a new tool with defaults, an id-only stub
 * or a copy. LogInfo flattens the current values into one semicolon-separated string.
 */
using Common;
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;


namespace ToolControlSystem.Wcf
{
	/*
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: 
 * WcfTool objects get mapped to the Tool sql table via reflection
 * so changes to the fields of this object requires recompiling 
 * ToolHandler and the ToolControlSystem projections as well as redeploying 
 * the Sql db (RuntimeDatabase)
 * 
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: */

	[Serializable]
	[DataContract]
	public class WcfTool : NotifyPropertyChangedBase, ILoggable
	{
		#region Fields
		/// <summary>
		/// Backing fields for the notifying properties only; the auto-properties have
		/// compiler-generated storage instead.
		/// </summary>
		int mHomeLocationID;
		string mCustomerID;
		string mSerialNumber;
		string mUser01;
		string mUser02;
		decimal mQuantity;
		decimal? mQuantityThreshold;
		int? mColorTag;
		string mTag;
		#endregion
		#region Constructors
		/// <summary>
		/// Leaves every member at its default, so Quantity and HomeLocationID are 0 and every
		/// nullable is null.
		/// </summary>
		private WcfTool()
		{ }

		/// <summary>
		/// Assigns through the setters, so each notifying property fires OnPropertyChanged during
		/// construction unless its value equals the field default; for example a quantity of 0 or a
		/// null tag raises nothing.
		/// </summary>
		public WcfTool(int id, bool deactivated, int masterToolId, int defaultToolId, int homeLocationId, 
			int deviceLocationId, int? pocketId, int? parentToolId, string customerId, string serialNumber
			, string user01, string user02, decimal quantity, decimal? quantityThreshold, int? colorTag, string tag)
		{
			ID = id;
			Deactivated = deactivated;
			MasterToolID = masterToolId;
			DefaultToolID = defaultToolId;
			HomeLocationID = homeLocationId;
			DeviceLocationID = deviceLocationId;
			PocketID = pocketId;
			ParentToolID = parentToolId;
			CustomerID = customerId;
			SerialNumber = serialNumber;
			User01 = user01;
			User02 = user02;
			Quantity = quantity;
			QuantityThreshold = quantityThreshold;
			ColorTag = colorTag;
			Tag = tag;
		}

		/// <summary>
		/// Defaults Quantity to 1 and id to -1, and falls back to the device location for the home
		/// location: masterToolId 5, defaultToolId 7, deviceLocationId 12 and no homeLocationId
		/// give HomeLocationID 12 and DeviceLocationID 12, with PocketID null.
		/// </summary>
		public WcfTool(
			int masterToolId, int defaultToolId, int deviceLocationId, int? homeLocationId=null,
			int? pocketId=null, int id = -1)
		{
			ID = id;
			Quantity = 1;
			HomeLocationID = homeLocationId ?? deviceLocationId;
			MasterToolID = masterToolId;
			DefaultToolID = defaultToolId;
			DeviceLocationID = deviceLocationId;
			PocketID = pocketId;
		}

		/// <summary>
		/// Sets only ID, so Quantity stays 0 here, unlike the constructor above, which sets it to
		/// 1.
		/// </summary>
		public WcfTool(int id)
		{
			ID = id;
		} 


		/// <summary>
		/// Passes every property of the source to the full constructor, so a field added to the
		/// class must also be added to both argument lists or copies lose it. A null toolToCopy
		/// throws NullReferenceException while the arguments are evaluated.
		/// </summary>
		public WcfTool(WcfTool toolToCopy) : this(
			toolToCopy.ID, toolToCopy.Deactivated, toolToCopy.MasterToolID, toolToCopy.DefaultToolID,
			toolToCopy.HomeLocationID, toolToCopy.DeviceLocationID, toolToCopy.PocketID, toolToCopy.ParentToolID,
			toolToCopy.CustomerID, toolToCopy.SerialNumber, toolToCopy.User01, toolToCopy.User02, toolToCopy.Quantity, toolToCopy.QuantityThreshold,
			toolToCopy.ColorTag, toolToCopy.Tag)
		{ }
		#endregion

		#region Properties
		[ExcludeFromUpdateTest]
		[DataMember]
		public int ID { get; set; }
		[DataMember]
		public bool Deactivated { get; set; }
		[DataMember]
		public int MasterToolID { get; set; }
		[DataMember]
		public int DefaultToolID { get; set; }
		[DataMember]
		public int HomeLocationID
		{
			get { return mHomeLocationID; }
			set
			{
				// Compares before assigning so an unchanged value raises no notification; every
				// other notifying setter here follows the same pattern.
				if (value != mHomeLocationID)
				{
					mHomeLocationID = value;
					OnPropertyChanged("HomeLocationID");
				}
			}
		}
		[DataMember]
		public int DeviceLocationID { get; set; }

        [IsDbNullable]
		[DataMember]
		public int? PocketID { get; set; }

		[DataMember]
		[ExcludeFromUpdateTest]
		public int? ParentToolID { get; set; }

		[IsDbNullable]
		[DataMember]
		public string CustomerID
		{
			get { return mCustomerID; }
			set
			{
				if (mCustomerID != value)
				{
					mCustomerID = value;
					OnPropertyChanged("CustomerID");
				}
			}
		}
		[IsDbNullable]
		[DataMember]
		public string SerialNumber
		{ 
			get { return mSerialNumber; }
			set
			{
				if (mSerialNumber != value)
				{
					mSerialNumber = value;
					OnPropertyChanged("SerialNumber");
				}
			}
		}

		[IsDbNullable]
		[DataMember]
		public string User01
		{
			get { return mUser01; }
			set
			{
				if (mUser01 != value)
				{
					mUser01 = value;
					OnPropertyChanged("User01");
				}
			}
		}

		[IsDbNullable]
		[DataMember]
		public string User02
		{
			get { return mUser02; }
			set
			{
				if (mUser02 != value)
				{
					mUser02 = value;
					OnPropertyChanged("User02");
				}
			}
		}

		[DataMember]
		public decimal Quantity
		{
			get { return mQuantity; }
			set
			{
				if (mQuantity != value)
				{
					mQuantity = value;
					OnPropertyChanged("Quantity");
				}
			}
		}

		[IsDbNullable]
		[DataMember]
		public decimal? QuantityThreshold
		{
			get { return mQuantityThreshold; }
			set
			{
				// Lifted != treats null and any value as different and two nulls as equal, so
				// going from null to 0 notifies while null to null does not.
				if (mQuantityThreshold != value)
				{
					mQuantityThreshold = value;
					OnPropertyChanged("QuantityThreshold");
				}
			}
		}

		[IsDbNullable]
		[DataMember]
		public int? ColorTag
		{
			get { return mColorTag; }
			set
			{
				if (mColorTag != value)
				{
					mColorTag = value;
					OnPropertyChanged("ColorTag");
				}
			}
		}

		[IsDbNullable]
		[DataMember]
		public string Tag
		{
			get { return mTag; }
			set
			{
				if (mTag != value)
				{
					mTag = value;
					OnPropertyChanged("Tag");
				}
			}
		}
		#endregion

		/// <summary>
		/// Writes 'Name = value; ' pairs in a fixed order. Nullable numbers are left out when null,
		/// but string properties are always written, so a null CustomerID shows as 'CustomerID = ;
		/// '.
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();

			// Numbers and booleans are formatted with the current culture, so a Quantity of 2.5
			// can log as 2,5 on some machines.
			sb.Append(string.Format("{0} = {1}; ", "ID", ID));
			sb.Append(string.Format("{0} = {1}; ", "Deactivated", Deactivated));
			sb.Append(string.Format("{0} = {1}; ", "MasterToolID", MasterToolID));
			sb.Append(string.Format("{0} = {1}; ", "DefaultToolID", DefaultToolID));
			sb.Append(string.Format("{0} = {1}; ", "HomeLocationID", HomeLocationID));
			sb.Append(string.Format("{0} = {1}; ", "DeviceLocationID", DeviceLocationID));
			if (ParentToolID.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "ParentToolID", ParentToolID.Value));
			if (PocketID.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "PocketID", PocketID.Value));
			sb.Append("CustomerID = " + CustomerID + "; ");
			sb.Append("SerialNumber = " + SerialNumber + "; ");

			sb.Append("User01 = " + User01 + "; ");
			sb.Append("User02 = " + User02 + "; ");
			sb.Append(string.Format("{0} = {1}; ", "Quantity", Quantity));
			if (QuantityThreshold.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "QuantityThreshold", QuantityThreshold.Value));
			if (ColorTag.HasValue)
				sb.Append(string.Format("{0} = {1:X}; ", "ColorTag", ColorTag.Value));
			sb.Append("Tag = " + Tag + "; ");

		
			return sb.ToString();
		}
	}
}
