using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
   /// <summary>
   /// This updates the device's current tree structure.
   /// </summary>
   public class LocationTreeUpdater : IDbUpdateManager
   {
      public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTreeUpdater;
      /// <summary>
      /// List of the whole tree
      /// </summary>
      private WcfLocationClosure[] mUpdate;
      private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

      /// <summary>
      /// Pass the update to be processed.
      /// </summary>

      public LocationTreeUpdater(WcfLocationClosure[] update)
      {
         mUpdate = update;
      }

      /// <summary>
      /// Gets the type of update that will occur.
      /// </summary>
      /// <returns></returns>
      public string GetUpdateType()
      {
         return "LocationTreeUpdater";
      }

      /// <summary>
      /// Gets the update description that will occur.
      /// </summary>

      public string GetUpdateInfo()
      {
         return "";
      }

      /// <summary>
      /// Gets the previous update description that occurred.
      /// </summary>
      /// <returns></returns>
      public string GetPreviousInfo()
      {
         return "";
      }

      /// <summary>
      /// Creates log messages to log the changes.
      /// </summary>
      /// <param name="db">database handler</param>
      /// <returns></returns>
      public List<WcfEventLog> LogChanges(LogInfo logInfo)
      {

         return new List<WcfEventLog>();
      }

      public List<WcfEventLog> RecordedEvents => mRecordedEvents;

      /// <summary>
      /// Validates an update.
      /// </summary>
      /// <param name="db">Is the database connection being used to manage the update.</param>
      public List<ValidationError> Validate(LogInfo logInfo)
      {
         return new List<ValidationError>(0);
      }

      /// <summary>
      /// This method manages the update.
      /// </summary>
      /// <param name="db"></param>
      public void ManageUpdate(LogInfo logInfo)
      {
         // The tree is replaced as a whole inside one transaction, so a failure leaves the
         // previous tree in place.
         using (TransactionScope ts = new TransactionScope())
         {
            
            // The connection must join the ambient transaction, otherwise its writes are not
            // covered by the scope.
            logInfo.DbConnection.EnlistTransaction(Transaction.Current);
            LocationTreeDb locTreeDb = new LocationTreeDb(logInfo.DbConnection);
            locTreeDb.ReplaceTree(mUpdate.ToList());
            ts.Complete();
         }
      }
   }
}
