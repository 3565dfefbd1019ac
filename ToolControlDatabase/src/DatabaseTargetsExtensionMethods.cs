/*
 * Adds an extension that tells whether a database target is the Service target, by plain equality.
 */
using System.Data.Odbc;
using ToolControlDatabase;

namespace ToolControlDatabase
{
  public static class DatabaseTargetsExtensionMethods
  {
    public static bool IsServiceDb(this TableCreation.DatabaseTargets targetDb) {
      return targetDb == TableCreation.DatabaseTargets.Service;
    }
  }
}
