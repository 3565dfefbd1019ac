/*
 * Backs the history tab: it loads event log entries for a date range, filtered either by the
 * current location (normal mode) or by a forensics target, into a sorted and filterable
 * collection. It also shows the archived drawer, portal and region-of-interest images for the
 * selected entry. Every reload goes through ChangeFilterMode, which validates the request, waits
 * until no other load runs, sets BusyDownloading, fetches on a worker thread and then drains the
 * events that arrived meanwhile. Live events arrive through OnEventUpdate on a background thread
 * and share mUpdateLock, mEventQueue and BusyDownloading with the load, so each event is either
 * added at once or queued until the load ends. Selecting an entry refreshes a session cache first
 * and then the image properties, and several toggle properties re-run that update.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Data.Common;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using ToolControlReports;
using System.Reflection;
using Reports;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.WpfResources;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.History
{
	/// <summary>
	/// Column filtering and FilterPredicate come from AbstractFilteredDataGridColumns; as an
	/// IAdminTabItem it reports no editable changes.
	/// </summary>
	public class HistoryVM : AbstractFilteredDataGridColumns, IAdminTabItem
	{
		/// <summary>
		/// Length of the default normal-mode window: InitializeCurrentFilterMode subtracts it from
		/// today's midnight, so 7 days loads from midnight seven days ago to today's midnight.
		/// </summary>
		private TimeSpan mDefaultHistoryLoadTimeSpan;
		/// <summary>
		/// Length of the window for hot-link forensics requests, which end at the current time
		/// rather than at midnight.
		/// </summary>
		private TimeSpan mDefaultForensicsLoadTimeSpan;
		/// <summary>
		/// Kept so ExportCommandExecute can read the filtered view on the UI thread;
		/// HistoryItemsView is this source's View.
		/// </summary>
		private CollectionViewSource mHistoryItemsCollectionViewSource;

		public HistoryVM(IDisplayManagerInfo info) : base(info)
		{
			mDefaultHistoryLoadTimeSpan = TimeSpan.FromDays(7);
			mDefaultForensicsLoadTimeSpan = TimeSpan.FromDays(7);

			// Handled on a background thread, with the subscriber reference kept alive, so Dispose
			// has to unsubscribe explicitly.
			mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.BackgroundThread, true);
			// Each command routes exceptions through the error handler factory under its own
			// condition location; this one only toggles two test columns.
			TestColumnChangeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_TestColumnChangeCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return true;
				}),
				ExecuteDelegate = (x =>
				{
					TestColumnChangeCommandExecute();
				})
			};

			EditHistoryFilterCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_EditHistoryFilterCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return true;
				}),
				ExecuteDelegate = (x =>
				{
					EditHistoryFilterCommandExecute();
				})
			};

			ExportDataCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_ExportDataCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return true;
				}),
				ExecuteDelegate = (x =>
				{
					ExportDataCommandExecute();
				})
			};

			// The three image export commands are enabled only while the matching image source is
			// non-null.
			ExportOpenImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_ExportImageCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return ExportOpenImageCommandCanExecute();
				}),
				ExecuteDelegate = (x =>
				{
					ExportOpenImageCommandExecute();
				})
			};

			ExportCloseImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_ExportImageCommand1, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return ExportCloseImageCommandCanExecute();
				}),
				ExecuteDelegate = (x =>
				{
					ExportCloseImageCommandExecute();
				})
			};

			ExportPortalImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryVM_ExportPortalImageCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = (x =>
				{
					return ExportPortalImageCommandCanExecute();
				}),
				ExecuteDelegate = (x =>
				{
					ExportPortalImageCommandExecute();
				})
			};

			// Offered only while IsAltFilterMode is set, which ChangeFilterMode takes from the
			// loaded request's IsForensicsMode.
			ClearForensicsModeCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.HistoryVM_ClearForensicsModeCommand, HandlerType.DisplayOverlay_Background, true)
			{
				CanExecuteDelegate = x => IsAltFilterMode,
				ExecuteDelegate = (x => ClearForensicsModeCommandExecute())
			};

			//need to initialize our collection on the UI thread
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
				{
					HistoryItems = new ObservableCollectionRange<EventDisplay>();
					mHistoryItemsCollectionViewSource = new CollectionViewSource { Source = HistoryItems };
					HistoryItemsView = mHistoryItemsCollectionViewSource.View;
					// Newest events first; the view's filter is FilterPredicate, reapplied by
					// OnFilterRefresh when column filters change.
					HistoryItemsView.SortDescriptions.Add(new SortDescription("EventTime", ListSortDirection.Descending));
					HistoryItemsView.Filter = FilterPredicate;
				});

			BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);

			// Must run before InitializeHistoryAtCreation, which loads whatever mCurrentFilterMode
			// holds at that moment.
			InitializeCurrentFilterMode();

			// Initial grid columns; each maps a localized header to an EventDisplay property name
			// that ExportCommandExecute later resolves by reflection, so each name must match a
			// real property.
			var testList = new List<CustomColumnInfo> {
				new CustomColumnInfo (GUIStrings.Date, "EventTimeLocal", false, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.Action, "ActionName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.DrawerAbbrev, "Drawer", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.PartNumber, "PartNumber", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.Employee, "EmployeeName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.AffectedEmployee , "AffectedEmployeeName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.LocationSource, "LocationSourceName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.LocationDestination, "LocationDestName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.Group, "GroupName", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.Info, "DataIdString", true, BindingMode.OneTime),
				new CustomColumnInfo (GUIStrings.Data, "Data", true, BindingMode.OneTime),
			};

			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
				VisibleColumns = new ObservableCollectionRange<CustomColumnInfo>(testList));

			// Starts the first load without awaiting it, so the constructor returns while data may
			// still be downloading.
			InitializeHistoryAtCreation();

			mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated, ThreadOption.BackgroundThread, true);
		}

		/// <summary>
		/// Override hook: refreshes the view so FilterPredicate is reapplied, then recomputes
		/// IsFiltered, which also counts active column filters.
		/// </summary>
		protected override void OnFilterRefresh()
		{
			BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);
			FilterChanged();
		}

		public string ShowImagesString { get; } = GUIStrings.Show + ": " + GUIStrings.ArchiveImage;
		public string HideImagesString { get; } = GUIStrings.Hide + ": " + GUIStrings.ArchiveImage;

		/// <summary>
		/// Builds the default normal request from midnight seven days back to today's midnight, for
		/// the current location or -1 when none is set, and stores it as both current and normal
		/// mode without loading anything.
		/// </summary>
		private void InitializeCurrentFilterMode()
		{
			DateTime now = DateTime.Now.Date;
			DateTime startTime = now - mDefaultHistoryLoadTimeSpan;
			WcfDbEventStreamRequest req = new WcfDbEventStreamRequest(startTime, now, mInfo.CurrentLocation?.Id ?? -1, mInfo.SelectedLanguage,
				GUIStrings.Normal + ": " + (mInfo.CurrentLocation?.DisplayName ?? GUIStrings.None));
			CurrentFilterMode = req;
			mNormalFilterMode = mCurrentFilterMode;
		}

		/// <summary>
		/// async void wrapper so non-async callers can start a load of mCurrentFilterMode; the
		/// caller cannot observe its completion or exceptions.
		/// </summary>
		private async void InitializeHistoryAtCreation()
		{
			await ChangeFilterMode(mCurrentFilterMode);
		}

		/// <summary>
		/// Both handlers are removed before base disposal so no further background event reaches
		/// this instance.
		/// </summary>
		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);
			mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);

			base.Dispose();
		}

		/// <summary>
		/// In normal mode a location change reloads the same dates for the new location; a
		/// forensics view is left as it is.
		/// </summary>
		private async void OnCurrentLocationUpdated(WcfLocation obj)
		{
			if (!mCurrentFilterMode.IsForensicsMode)
			{
				var mode = mCurrentFilterMode.Clone();
				mode.ObjectID = mInfo.CurrentLocation.Id;
				mode.DisplayText = GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName;
				await ChangeFilterMode(mode);
			}
		}

		public ObservableCollectionRange<CustomColumnInfo> VisibleColumns { get; set; }

		#region IAdminTabItem

		#region Implementation of IAdminTabItem

		/// <summary>
		/// This tab has no editable state: saving always succeeds, clearing does nothing and
		/// IsChanged is always false.
		/// </summary>
		public bool SaveChanges()
		{
			return true;
		}

		public void ClearChanges()
		{
		}

		public bool IsChanged
		{
			get { return false; }
		}

		public bool IsSelected { get; set; }

		#endregion

		private bool mIsFiltered = false;

		#region IAdminTabItem

		/// <summary>
		/// Raises PropertyChanged only when the value actually changes.
		/// </summary>
		public bool IsFiltered
		{
			get
			{
				return mIsFiltered;
			}
			set
			{
				if (mIsFiltered != value)
				{
					mIsFiltered = value;
					OnPropertyChanged("IsFiltered");
				}
			}
		}

		#endregion

		/// <summary>
		/// if the endtime of the filter is > 1 day ago or the startime is a day in the future,
		/// treat the UI as if it is filtered.
		/// </summary>
		private void FilterChanged()
		{
			// Example: the default mode ends at today's midnight, so EndTime plus one day is
			// tomorrow's midnight, later than now, and its start is past; unless forensics or a
			// column filter is active, IsFiltered is false. A range ending three days ago puts
			// EndTime plus one day in the past, so IsFiltered is true.
			IsFiltered = mCurrentFilterMode.EndTime.AddDays(1) < DateTime.Now || mCurrentFilterMode.StartTime > DateTime.Now || mCurrentFilterMode.IsForensicsMode || DataGridColumnFilterIsActive();
		}

		/// <summary>
		/// Resets to the default normal mode, starts a reload without awaiting it, then clears the
		/// grid's column filters.
		/// </summary>
		public void ClearFilters()
		{
			InitializeCurrentFilterMode();
			InitializeHistoryAtCreation();
			ClearDataGridColumnFilters();
		}

		/// <summary>
		/// Builds a forensics request covering the last 7 days up to now and opens the filter
		/// editor with it as the primary choice and the current mode as the alternative; nothing
		/// loads until the user confirms.
		/// </summary>
		public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
		{
			DateTime now = DateTime.Now;
			if ((EventLogDataTypes)hotLink.ForensicsType == EventLogDataTypes.Tools)
			{
				// Tool hot links from a tool check controller or a portal use the three-id tool
				// request, filtering on transfers to a location for a controller and on issuances
				// for a portal; every other hot link falls through to the request keyed by
				// forensics type and id.
				if ((LocationTypes)hotLink.DeviceLocationType == LocationTypes.ToolCheckController || (LocationTypes)hotLink.DeviceLocationType == LocationTypes.Portal)
				{
					AskUserToSelectFilterMode(new WcfDbEventStreamRequest(now - mDefaultForensicsLoadTimeSpan, now, hotLink.Id, hotLink.AdditionalId, hotLink.ThirdId,
						(LocationTypes)hotLink.DeviceLocationType == LocationTypes.ToolCheckController ? LogActions.TransferToLocation : LogActions.Issuance,
						GUIStrings.Forensics + ": " + hotLink.DisplayName, mInfo.SelectedLanguage),
						mCurrentFilterMode);
					return;
				}
			}
			AskUserToSelectFilterMode(new WcfDbEventStreamRequest(now - mDefaultForensicsLoadTimeSpan, now, hotLink.ForensicsType, hotLink.Id,
				GUIStrings.Forensics + ": " + hotLink.DisplayName, mInfo.SelectedLanguage),
				mCurrentFilterMode);
		}

		#endregion

		/// <summary>
		/// Filled by ChangeFilterMode and by the live event paths; the grid binds to
		/// HistoryItemsView, which sorts and filters this collection.
		/// </summary>
		public ObservableCollectionRange<EventDisplay> HistoryItems { get; set; }

		public ICollectionView HistoryItemsView { get; private set; }

		private EventDisplay mSelectedEventDisplay = null;
		/// <summary>
		/// The setter does not compare values: assigning the same entry again still raises
		/// PropertyChanged and reruns the session and image update.
		/// </summary>
		public EventDisplay SelectedEventDisplay
		{
			get
			{
				return mSelectedEventDisplay;
			}
			set
			{
				mSelectedEventDisplay = value;
				OnPropertyChanged("SelectedEventDisplay");
				OnSelectedEventDisplayChanged(value);
			}
		}

		private String mToolHighliteDetailsString = GUIStrings.None;
		public String ToolHighliteDetailsString
		{
			get { return mToolHighliteDetailsString; }
			set
			{
				if (mToolHighliteDetailsString != value)
				{
					mToolHighliteDetailsString = value;
					OnPropertyChanged("ToolHighliteDetailsString");
				}
			}
		}

		/// <summary>
		/// Order matters: the session cache is updated first because the image update reads
		/// mLastSessionCached. Both steps run inside the display handler, and the session lookup
		/// has its own wrapper and condition location.
		/// </summary>
		private void OnSelectedEventDisplayChanged(EventDisplay selectedEventDisplay)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HistoryVM_OnSelectedEventDisplayChanged, mInfo, () =>
			{
				ExceptionHelper.ConvertToToolControlWrapper(ConditionLocations.HistoryVM_OnSelectedEventDisplayChanged1, () =>
				{
					UpdateSessionCache(selectedEventDisplay);
				});
				UpdateArchiveImageDisplayForSelectedEventDisplayChanged(selectedEventDisplay);
			});
		}

		/// <summary>
		/// Last fetched session and region of interest, so selecting further entries of the same
		/// session or ROI avoids a service call.
		/// </summary>
		WcfSession mLastSessionCached = null;
		WcfRoi mLastRoiCached = null;

		/// <summary>
		/// Fetches session info only when the entry's session or device id differs from the cached
		/// one, then copies the cached FilesAvailable onto the entry; entries lacking either id
		/// leave the cache and FilesAvailable untouched.
		/// </summary>
		private void UpdateSessionCache(EventDisplay selectedEventDisplay)
		{
			//update session cache for determining available FDX records
			if (selectedEventDisplay != null && selectedEventDisplay.SessionID != null &&
				selectedEventDisplay != null && selectedEventDisplay.DeviceID != null)
			{
				int sessionId = selectedEventDisplay.SessionID.Value;
				int deviceID = selectedEventDisplay.DeviceID.Value;
				if (mLastSessionCached == null || mLastSessionCached.SessionID != sessionId || mLastSessionCached.LocationID != deviceID)
				{
					ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.HistoryVM_OnSelectedEventDisplayChanged2, () => mLastSessionCached = mInfo.ServiceInterface.GetSessionInfo(deviceID, sessionId));
				}

				selectedEventDisplay.FilesAvailable = mLastSessionCached?.FilesAvailable;
			}
		}

		/// <summary>
		/// Does nothing when nothing is selected or archive images are off; otherwise sets the tool
		/// caption, the open and close drawer images, the portal image and the ROI, each paired
		/// with an error message for the missing case.
		/// </summary>
		private void UpdateArchiveImageDisplayForSelectedEventDisplayChanged(EventDisplay selectedEventDisplay)
		{
			if (selectedEventDisplay == null || !ArchiveImageDisplayEnabled)
				return;

			if (selectedEventDisplay.ToolID != null)
			{
				ToolHighliteDetailsString = selectedEventDisplay.PartNumber + " - " + selectedEventDisplay.ToolName;
			}
			else
			{
				ToolHighliteDetailsString = GUIStrings.None;
			}

			// Set when either drawer image loads; the ROI overlay below is shown only if one did.
			bool imageFound = false;
			// Drawer images need a drawer number above 0 plus session and device ids; the portal
			// image is hidden here and may be shown again by the issuance branch below.
			if (selectedEventDisplay.Drawer != null && selectedEventDisplay.Drawer > 0 && selectedEventDisplay.SessionID != null && selectedEventDisplay.DeviceID != null)
			{
				ShowPortalImage = false;
				PortalImageSource = null;

				int drawerId = selectedEventDisplay.Drawer.Value;
				if (mLastSessionCached != null)
				{
					// Getters are created once and reused; RefreshIfRequired returning true means
					// it reloaded for a new session or drawer, and the source is also re-read
					// while it is still null from an earlier failed load.
					if (mOpenImageGetter == null)
					{
						// The third argument selects the image: false for the open image here,
						// true for the close image below.
						mOpenImageGetter = new ArchiveImageGetter(mLastSessionCached, drawerId, false, mInfo.StreamInterface, null);
						OpenImageSource = mOpenImageGetter.ImageSource;
					}
					else if (mOpenImageGetter.RefreshIfRequired(mLastSessionCached, drawerId, false) || OpenImageSource == null)
					{
						//if a refresh was done then we know its time to refresh the image ui again
						OpenImageSource = mOpenImageGetter.ImageSource;
					}

					if (OpenImageSource == null)
					{
						OpenImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
					}
					else
					{
						imageFound = true;
						OpenImageErrorMessage = string.Empty;
					}

					if (mCloseImageGetter == null)
					{
						mCloseImageGetter = new ArchiveImageGetter(mLastSessionCached, drawerId, true, mInfo.StreamInterface, null);
						CloseImageSource = mCloseImageGetter.ImageSource;
					}
					else if (mCloseImageGetter.RefreshIfRequired(mLastSessionCached, drawerId, true) || CloseImageSource == null)
					{
						CloseImageSource = mCloseImageGetter.ImageSource;
					}

					if (CloseImageSource == null)
					{
						CloseImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
					}
					else
					{
						imageFound = true;
						CloseImageErrorMessage = string.Empty;
					}
				}
				else
				{
					// Drawer and ids are present but no session info is cached, so both images
					// report an incomplete session.
					OpenImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;
					CloseImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;
					CloseImageSource = null;
					OpenImageSource = null;
				}
			}
			else
			{
				OpenImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
				CloseImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
				CloseImageSource = null;
				OpenImageSource = null;
			}

			// Portal images apply only to issuance events with a source location; the portal's
			// serial number is found for that inventory location with a direct database query.
			if (selectedEventDisplay.ActionID == LogActions.Issuance && selectedEventDisplay.LocationSourceID != null)
			{
				ShowPortalImage = true;
				string serialNumber = null;
				//get the serial number for the portal (this is risky because its not setup to support multiple portals com dbs)
				using (DbConnection mConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					mConnection.Open();
					ToolControlDatabase.Getters.WcfDeviceGetter deviceGetter = new ToolControlDatabase.Getters.WcfDeviceGetter(mConnection);
					serialNumber = deviceGetter.GetByInventoryLocationId(selectedEventDisplay.LocationSourceID.Value)?.SerialNumber;
				}

				if (serialNumber != null)
				{
					if (mPortalImageGetter == null)
					{
						// Keyed by portal serial number and event time, and reused across
						// selections like the drawer getters.
						mPortalImageGetter = new PortalImageGetter(serialNumber, selectedEventDisplay.EventTime, mInfo.StreamInterface, null);
						PortalImageSource = mPortalImageGetter.ImageSource;
					}
					else if (mPortalImageGetter.RefreshIfRequired(serialNumber, selectedEventDisplay.EventTime) || PortalImageSource == null)
					{
						PortalImageSource = mPortalImageGetter.ImageSource;
					}
				}
				else
				{
					PortalImageSource = null;
				}

				if (PortalImageSource == null)
				{
					PortalImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
				}
				else
				{
					PortalImageErrorMessage = string.Empty;
				}
			}
			else
			{
				PortalImageSource = null;
				PortalImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
			}

			if (ToolROIDisplayEnabled)
			{
				// The ROI is shown only when ROI display is on, the entry has an ROI id and a
				// drawer image loaded.
				if (selectedEventDisplay.RoiID != null && imageFound)
				{
					bool cacheRefreshed = false;
					// ROI info is fetched only when the id differs from the cached one;
					// cacheRefreshed becomes true only if that call completes.
					if (mLastRoiCached == null || mLastRoiCached.ID != selectedEventDisplay.RoiID)
					{
						ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.HistoryVM_OnSelectedEventDisplayChanged3, () =>
						{
							mLastRoiCached = mInfo.ServiceInterface.GetRoiInfo(selectedEventDisplay.RoiID.Value);
							cacheRefreshed = true;
						});
					}

					//only do another round of ui refresh if the roi rectangle needs to refresh.
					if ((!ToolRoiIsActive || cacheRefreshed) && mLastRoiCached != null)
					{
						// The rectangle is rebuilt only when the ROI was inactive or its cached
						// info just changed.
						ToolROI = new Rectangle(mLastRoiCached.X, mLastRoiCached.Y, mLastRoiCached.Width, mLastRoiCached.Height);
					}

					// Trace: when the ROI was inactive, this setter flips it to true and calls
					// OnSelectedEventDisplayChanged again; in that nested run ToolRoiIsActive is
					// already true and the ROI id matches the cache, so no rebuild happens and
					// setting true again is a no-op, ending the recursion after one level.
					ToolRoiIsActive = true;
				}
				else
				{
					ToolRoiIsActive = false;
				}
			}
		}

		private bool mShowPortalImage = false;
		public bool ShowPortalImage
		{
			get { return mShowPortalImage; }
			set
			{
				if (mShowPortalImage != value)
				{
					mShowPortalImage = value;
					OnPropertyChanged("ShowPortalImage");
				}
			}
		}

		private ImageSource mPortalImageSource;
		public ImageSource PortalImageSource
		{
			get { return mPortalImageSource; }
			set
			{
				mPortalImageSource = value;
				OnPropertyChanged("PortalImageSource");
			}
		}

		private String mPortalImageErrorMessage = string.Empty;
		public String PortalImageErrorMessage
		{
			get { return mPortalImageErrorMessage; }
			set
			{
				mPortalImageErrorMessage = value;
				OnPropertyChanged("PortalImageErrorMessage");
			}
		}

		private bool mArchiveImageDisplayEnabled = true;
		public bool ArchiveImageDisplayEnabled
		{
			get { return mArchiveImageDisplayEnabled; }
			set
			{
				mArchiveImageDisplayEnabled = value;
				// No equality check: setting true always re-runs the selection update; setting
				// false turns off ROI display, which in turn clears ToolRoiIsActive.
				if (value)
				{
					OnSelectedEventDisplayChanged(SelectedEventDisplay);
				}
				else
				{
					//you cant have an ROI now without an image being disabled
					ToolROIDisplayEnabled = false;
				}
				OnPropertyChanged("ArchiveImageDisplayEnabled");
			}
		}

		private bool mToolRoiIsActive = false;
		public bool ToolRoiIsActive
		{
			get { return mToolRoiIsActive; }
			set
			{
				// The value is stored before the re-run below so the nested update sees the ROI as
				// active and does not recurse further.
				if (mToolRoiIsActive != value)
				{
					mToolRoiIsActive = value;
					if (value)
					{
						//reset the cached info when it becomes active (need to make sure the rectangle is shown again)
						OnSelectedEventDisplayChanged(SelectedEventDisplay);
					}
					OnPropertyChanged("ToolRoiIsActive");
				}
			}
		}

		private Rectangle mToolROI = new Rectangle(0, 0, 0, 0);
		public Rectangle ToolROI
		{
			get
			{
				return mToolROI;
			}
			set
			{
				mToolROI = value;
				OnPropertyChanged("ToolROI");
			}
		}

		private bool mToolROIDisplayEnabled = true;
		public bool ToolROIDisplayEnabled
		{
			get { return mToolROIDisplayEnabled; }
			set
			{
				// Same pattern as ArchiveImageDisplayEnabled: enabling re-runs the selection
				// update, disabling hides the ROI.
				mToolROIDisplayEnabled = value;
				if (value)
				{
					OnSelectedEventDisplayChanged(SelectedEventDisplay);
				}
				else
				{
					ToolRoiIsActive = false;
				}
				OnPropertyChanged("ToolROIDisplayEnabled");
			}
		}

		private String mOpenImageErrorMessage = string.Empty;
		public String OpenImageErrorMessage
		{
			get { return mOpenImageErrorMessage; }
			set
			{
				mOpenImageErrorMessage = value;
				OnPropertyChanged("OpenImageErrorMessage");
			}
		}

		private String mCloseImageErrorMessage = string.Empty;
		public String CloseImageErrorMessage
		{
			get { return mCloseImageErrorMessage; }
			set
			{
				mCloseImageErrorMessage = value;
				OnPropertyChanged("CloseImageErrorMessage");
			}
		}


		/// <summary>
		/// Reused across selections; also the source when the open image is saved to a file.
		/// </summary>
		ArchiveImageGetter mOpenImageGetter;
		private ImageSource mOpenImageSource;
		public ImageSource OpenImageSource
		{
			get { return mOpenImageSource; }
			set
			{
				mOpenImageSource = value;
				OnPropertyChanged("OpenImageSource");
			}
		}

		/// <summary>
		/// Reused across selections; also the source when the close image is saved to a file.
		/// </summary>
		ArchiveImageGetter mCloseImageGetter;
		private ImageSource mCloseImageSource;
		public ImageSource CloseImageSource
		{
			get { return mCloseImageSource; }
			set
			{
				mCloseImageSource = value;
				OnPropertyChanged("CloseImageSource");
			}
		}

		/// <summary>
		/// Created for the first issuance entry whose portal serial is known; saved by
		/// OnPortalImagePathSelected.
		/// </summary>
		PortalImageGetter mPortalImageGetter;

		/// <summary>
		/// mCurrentFilterMode is the request in local times as shown; mEffectiveFilterMode is its
		/// UTC copy with the end pushed one day later, used for the fetch and for live event
		/// conversion; mNormalFilterMode is the last non-forensics request.
		/// </summary>
		private WcfDbEventStreamRequest mCurrentFilterMode;
		private WcfDbEventStreamRequest mEffectiveFilterMode;
		private WcfDbEventStreamRequest mNormalFilterMode;

		public WcfDbEventStreamRequest CurrentFilterMode
		{
			get
			{
				return mCurrentFilterMode;
			}

			set
			{
				mCurrentFilterMode = value;
				OnPropertyChanged("CurrentFilterMode");
			}
		}

		/// <summary>
		/// Set true under mUpdateLock when ChangeFilterMode claims a load and cleared when the load
		/// ends; OnEventUpdate and ExportCommandExecute read it to queue events or to wait.
		/// </summary>
		private Boolean mBusyDownloading;
		public Boolean BusyDownloading
		{
			get
			{
				return mBusyDownloading;
			}

			set
			{
				mBusyDownloading = value;
				OnPropertyChanged("BusyDownloading");
			}
		}

		public ICommand EditHistoryFilterCommand { get; }

		public ICommand ExportDataCommand { get; }

		public ICommand ExportOpenImageCommand { get; }

		public ICommand ExportCloseImageCommand { get; }

		public ICommand ExportPortalImageCommand { get; }

		public ICommand TestColumnChangeCommand { get; }

		public ICommand ClearForensicsModeCommand { get; }

		/// <summary>
		/// True while the loaded request is a forensics one; it enables ClearForensicsModeCommand
		/// and decides how the filter editor opens.
		/// </summary>
		private bool mIsAltFilterMode;
		public bool IsAltFilterMode
		{
			get
			{
				return mIsAltFilterMode;
			}
			set
			{
				mIsAltFilterMode = value;
				OnPropertyChanged("IsAltFilterMode");
			}
		}

		/// <summary>
		/// Keeps the current dates but switches back to a normal request for the current location.
		/// </summary>
		private async void ClearForensicsModeCommandExecute()
		{
			await ChangeFilterMode(new WcfDbEventStreamRequest(mCurrentFilterMode.StartTime, mCurrentFilterMode.EndTime, mInfo.CurrentLocation.Id, mInfo.SelectedLanguage, GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName));
		}

		private void EditHistoryFilterCommandExecute()
		{
			// make a fresh copy of the current normal filter
			var normal = new WcfDbEventStreamRequest(mCurrentFilterMode.StartTime, mCurrentFilterMode.EndTime, mInfo.CurrentLocation.Id, mInfo.SelectedLanguage, GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName);
			// In forensics mode the editor opens on a copy of the current forensics request with
			// the normal request as alternative; otherwise it opens on the normal request with no
			// alternative.
			var alt = mIsAltFilterMode ? mCurrentFilterMode.Clone() : null;
			AskUserToSelectFilterMode(mIsAltFilterMode ? alt : normal, mIsAltFilterMode ? normal : alt);
		}

		/// <summary>
		/// Launches a popup that makes the user select a filter mode (either normal or forensics).
		/// When the selection is made, the onComplete delegate will be invoked with a forensics or
		/// normal filter constructed from the user-entered info.
		/// </summary>
		private void AskUserToSelectFilterMode(WcfDbEventStreamRequest primaryMode, WcfDbEventStreamRequest secondaryMode)
		{
			// OnUserSelectedHistoryFilter is handed to the editor as its completion callback.
			var overlayVM = new HistoryFilterEditorVM(mInfo, primaryMode, secondaryMode, OnUserSelectedHistoryFilter);
			overlayVM.Launch();
		}

		/// <summary>
		/// A null selection is only logged; the current mode and data stay unchanged.
		/// </summary>
		private async void OnUserSelectedHistoryFilter(WcfDbEventStreamRequest newMode)
		{
			// do an early sanity check on drop-down default object. might not be necessary
			if (newMode == null)
			{
				Log.Write("Null response");
			}
			else
			{
				//debugging
				Log.Write("User input: " + newMode.LogInfo());
				await ChangeFilterMode(newMode);
			}
		}

		/// <summary>
		/// Invalid requests are reported and rejected before any state or data changes.
		/// </summary>
		private async Task ChangeFilterMode(WcfDbEventStreamRequest newMode)
		{
			//if we want to validate do it here.
			var errors = newMode.Validate();
			if (errors.Count > 0)
			{
				var err = string.Join(Environment.NewLine, errors);
				Log.Write(Log.Type.ERROR, "Validation error: " + err);
				new MessageOverlayVM(err, mInfo).Launch();
				return;
			}

			/* 
			 * Note: this is a *really* weird way to do a spinlock (which is what it is).
			 */
			// This waits for any running load to finish by polling every 500 ms. mUpdateLock is
			// held only for the check and the claim, and the wait yields the thread, so the
			// running load can finish its flush and its continuation.
			while (true)
			{
				lock (mUpdateLock)
				{
					if (!BusyDownloading)
					{
						BusyDownloading = true;
						break;
					}
				}
				await Task.Delay(500);
			}
			// Restarted after the load is claimed, so the logged duration leaves out time spent
			// waiting for another load.
			mStopWatch.Restart();
			// Only normal requests are remembered as the normal mode, so forensics views do not
			// overwrite it.
			if (!newMode.IsForensicsMode) mNormalFilterMode = newMode;
			CurrentFilterMode = newMode;

			mEffectiveFilterMode = newMode.Clone();
			// Example: a range whose end date is given as that day's local midnight gets a UTC end
			// at the following midnight, so events during the whole end day are included.
			mEffectiveFilterMode.StartTime = newMode.StartTime.ToUniversalTime();
			mEffectiveFilterMode.EndTime = newMode.EndTime.AddDays(1).ToUniversalTime();

			// Emptied before fetching, so the grid is empty during the download while live events
			// are only queued.
			HistoryItems.Clear();

			if (mInfo.StreamInterface == null)
			{
				new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.NoServiceConnection, ConditionLocations.HistoryVm_ChangeFilterMode), mInfo, null, GUIStrings.ServiceConnectionRequired).Launch();
			}
			else
			{
				try
				{
					// if this gets to be any more complicated consider moving it someplace useful for reuse
					var items = HistoryItems;
					// The database sync runs on a worker thread; HistoryItems was captured before
					// the await and receives the results after it.
					var toAdd = await Task.Run(() => new DbSyncer(mInfo).SyncDisplayEventLogs(mEffectiveFilterMode));
					items.AddRange(toAdd);
				}
				catch (ToolControlException tcx)
				{
					// Known tool control errors show their own display text, while anything else
					// is wrapped as an unhandled condition and logged as an alert; either way the
					// method carries on to the flush with whatever was added.
					Log.Write(tcx);
					new MessageOverlayVM(ExceptionHelper.DisplayStringForToolControlException(tcx), mInfo).Launch();
				}
				catch (Exception x)
				{
					var ex = new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.HistoryVm_ChangeFilterMode, x.Message);
					Log.Write(Log.Type.ALERT, $"{ex.DevInfo()}: {x}");
					new MessageOverlayVM(ExceptionHelper.DisplayStringForConditionInfo(ex), mInfo).Launch();
				}
			}

			/* 
			 * if there were events while we were busy downloading, run them through a filter here.
			 */
			FlushEventQueueAfterFetch();
			// The flush has already run before BusyDownloading is cleared, and IsFiltered is
			// recomputed for the new range first.
			FilterChanged();
			BusyDownloading = false;
			// Set after the flag is released; it enables or disables ClearForensicsModeCommand.
			IsAltFilterMode = newMode.IsForensicsMode;

			//resort it again since in the background it can be modified
			BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);
			Log.Write($"Refresh history filter took {mStopWatch.ElapsedMilliseconds} msecs");
		}




		#region Event Queue hackery

		/**
		 * Start of new event update logic
		 */
		private readonly Queue<WcfEventLog> mEventQueue = new Queue<WcfEventLog>();
		/// <summary>
		/// Guards mEventQueue, the BusyDownloading claim and every drain of queued events.
		/// </summary>
		private readonly object mUpdateLock = new object();
		private readonly Stopwatch mStopWatch = new Stopwatch();
		/// <summary>
		/// Converter used to localize action names when live events become display rows.
		/// </summary>
		private readonly TypeConverter mLogActionLocalizer = TypeDescriptor.GetConverter(typeof(LogActions));


		/// <summary>
		/// if we are still downloading when an event comes in, the event we compare it to won't match.
		/// We should just queue up the ids of the triggered events, and then do the compare at the end when
		/// the filter has been calculated.
		/// </summary>
		private void FlushEventQueueAfterFetch()
		{
			// Holds mUpdateLock and one connection for the whole drain. Queued events whose ID is
			// already listed, for example because the fetch returned them, are skipped, and
			// conversions that return null are dropped.
			lock (mUpdateLock)
			{
				using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					conn.Open();
					var updater = new ToolControlDatabase.Update.EventLogDb(conn, false);
					while (mEventQueue.Count > 0)
					{
						var evt = mEventQueue.Dequeue();
						if (!HistoryItems.Any(hi => hi.ID == evt.ID))
						{
							EventDisplay newItem = updater.ConvertWcfEventToDisplayEvent(evt, mEffectiveFilterMode, mLogActionLocalizer);
							if (newItem != null)
								HistoryItems.Add(newItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// A non-null batch is queued first; during a load the method then returns, leaving the
		/// queue for FlushEventQueueAfterFetch. Otherwise the whole queue, including leftovers, is
		/// converted with the effective filter and added in one range, without the duplicate ID
		/// check the flush does; a null array skips queuing but still drains.
		/// </summary>
		private void OnEventUpdate(WcfEventLog[] events)
		{
			lock (mUpdateLock)
			{
				if (events != null)
				{
					foreach (var ev in events)
					{
						mEventQueue.Enqueue(ev);
					}

					// add events to queue even if busy downloading, so they dont get lost
					if (BusyDownloading) return;
				}

				var queueToLocalDisplayEvents = new List<EventDisplay>();
				using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					conn.Open();
					var updater = new ToolControlDatabase.Update.EventLogDb(conn, false);
					while (mEventQueue.Count > 0)
					{
						var evt = mEventQueue.Dequeue();
						EventDisplay newItem = updater.ConvertWcfEventToDisplayEvent(evt, mEffectiveFilterMode, mLogActionLocalizer);
						if (newItem != null)
							queueToLocalDisplayEvents.Add(newItem);
					}
				}
				//dont use the global history for this
				HistoryItems.AddRange(queueToLocalDisplayEvents);
			}
		}
		/**
		 * End of event updaing changes
		 */
		#endregion

		public Func<List<double>> ColumnWidthsGetter { get; set; }

		/// <summary>
		/// Once a file is picked, the export runs through the error handler, so exceptions from
		/// ExportCommandExecute, such as the timeout, are reported there.
		/// </summary>
		private void ExportDataCommandExecute()
		{
			var overlayVm = new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Spreadsheet, false, filepath => mInfo.ErrorHandlerFactory.Invoke(
				() => ExportCommandExecute(filepath), ConditionLocations.HistoryVM_ExportDataCommandExecute), mInfo, FormatHelper.ExportDefaultFilenameGetter(GUIStrings.History));
			overlayVm.Launch();
		}

		/// <summary>
		/// Each call toggles two extra columns, removing each one if present and adding it
		/// otherwise.
		/// </summary>
		private void TestColumnChangeCommandExecute()
		{
			var column = VisibleColumns.FirstOrDefault(c => c.Header == "*Dest Parent Name");
			if (column != null)
			{
				VisibleColumns.Remove(column);
			}
			else
			{
				VisibleColumns.Add(new CustomColumnInfo("*Dest Parent Name", "LocationDestParentName", true, BindingMode.OneTime));
			}

			var wo = VisibleColumns.FirstOrDefault(c => c.Header == GUIStrings.WorkOrder);
			if (wo != null)
			{
				VisibleColumns.Remove(wo);
			}
			else
			{
				VisibleColumns.Add(new CustomColumnInfo(GUIStrings.WorkOrder, "WorkOrder", true, BindingMode.OneTime));
			}
		}

		/// <summary>
		/// data comes from the history items view in the HistoryVM (copy of property bindings)
		/// </summary>
		private void ExportCommandExecute(string destinationPath)
		{
			// A null path means the picker was cancelled.
			if (destinationPath == null) { return; }

			// Pairs each width with the header at the same index; ColumnWidthsGetter must be set
			// and return no more widths than there are visible columns.
			var columnWidths = ColumnWidthsGetter().Select((w, idx) => (Header: VisibleColumns[idx].Header, Width: w)).ToList();

			// Each binding target must name a public EventDisplay property, or GetValue below
			// throws.
			var bindingPropInfos = VisibleColumns.Select(vc => typeof(EventDisplay).GetProperty(vc.BindingTarget)).ToList();

			List<EventDisplay> historyItemsCopy = null;
			// Waits up to 20 tries of 500 ms, about 10 seconds, for a running load to end,
			// blocking the calling thread; the copy is taken on the UI thread while mUpdateLock is
			// held.
			for (int i = 0; i < 20; i++)
			{
				lock (mUpdateLock)
				{
					if (BusyDownloading)
					{
						Log.Write("Wait until history is done downloading");
					}
					else
					{
						//HACK: i dont know why but a strange null point error keeps happening here so just communicate with the ui thread to get the latest once
						ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => historyItemsCopy = mHistoryItemsCollectionViewSource.View.Cast<EventDisplay>().ToList());
						break;
					}
				}
				Thread.Sleep(500);
			}

			if (historyItemsCopy == null)
			{
				throw new TimeoutException("Timed-out waiting for data download");
			}

			var headerRows = new List<string[]>();

			//make sure to convert the content of the display objects to a string table
			foreach (EventDisplay evt in historyItemsCopy.OrderByDescending(item => item.EventTime))
			{
				// The copy comes from the filtered view, so only visible rows export, re-sorted
				// newest first; each cell is the property's ToString, or null when the value is
				// null.
				headerRows.Add(bindingPropInfos.Select(vp => vp.GetValue(evt)?.ToString()).ToArray());
			}

			// Header lines: the date range in short date format, the forensics target when in
			// forensics mode, then the descriptions from FilterDisplaysGetter.
			var filterInfo = new List<string>
			{
				GUIStrings.DateRange + ": " + mCurrentFilterMode.StartTime.ToString("d") + " - " + mCurrentFilterMode.EndTime.ToString("d")
			};

			if (mCurrentFilterMode.IsForensicsMode)
			{
				filterInfo.Add(mCurrentFilterMode.DisplayText);
			}

			filterInfo.AddRange(FilterDisplaysGetter());

			var headerInfo = new List<string>
			{
				FormatHelper.FilteredByFormattedGetter(mInfo.CurrentLocation, filterInfo),
				FormatHelper.RunTimeFormattedGetter()
			};

			// Writes the workbook to the chosen path, then confirms with a message.
			var exporter = new ExcelExporter(GUIStrings.History, headerInfo, columnWidths, headerRows);
			exporter.Execute(destinationPath);
			new MessageOverlayVM(GUIStrings.ExportComplete, mInfo).Launch();
		}

		private bool ExportOpenImageCommandCanExecute() => OpenImageSource != null;
		private bool ExportCloseImageCommandCanExecute() => CloseImageSource != null;
		private bool ExportPortalImageCommandCanExecute() => PortalImageSource != null;

		private void ExportCloseImageCommandExecute()
		{
			// The suggested file name comes from the close image getter and is null when no close
			// image was ever loaded.
			var overlayVm = new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, filepath => OnExportImagePathSelected(filepath, true), mInfo, mCloseImageGetter?.FileInfo?.FileName);
			overlayVm.Launch();
		}
		private void ExportOpenImageCommandExecute()
		{
			var overlayVm = new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, filepath => OnExportImagePathSelected(filepath, false), mInfo, mOpenImageGetter?.FileInfo?.FileName);
			overlayVm.Launch();
		}

		private void ExportPortalImageCommandExecute()
		{
			var overlayVm = new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, filepath => OnPortalImagePathSelected(filepath), mInfo, mPortalImageGetter?.FileInfo?.FileName);
			overlayVm.Launch();
		}
		/// <summary>
		/// Called with the picked path, where null means cancelled; saves through the close or open
		/// getter and reports any failure in a message instead of throwing.
		/// </summary>
		void OnExportImagePathSelected(string path, bool isCloseImage)
		{
			Log.Write($"User selected path {path} isCloseImage {isCloseImage}");
			if (path != null)
			{
				try
				{
					(isCloseImage ? mCloseImageGetter : mOpenImageGetter).SaveToFile(path);
					Log.Write("Successfully saved image");
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
				}
			}
		}

		/// <summary>
		/// Same flow as OnExportImagePathSelected, but saves through the portal image getter.
		/// </summary>
		void OnPortalImagePathSelected(string path)
		{
			Log.Write("User selected path " + path + " for portal image");
			if (path != null)
			{
				try
				{
					mPortalImageGetter.SaveToFile(path);
					Log.Write("Successfully saved image");
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
				}
			}
		}
	}
}
