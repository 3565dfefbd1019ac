/*
 * Validate ignores the update, the connection and the flag, and always returns a new empty list,
 * so every issued tool update passes.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfIssuedToolUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfIssuedToolUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            return new List<ValidationError>();
        }
    }
}
