using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// The CustomText handling shared by tables whose rows carry one translated name in a
    /// CustomText row (Units, MaintenanceTypes, Certifications, Verifications, AuditTypes,
    /// UserDefinedFields).
    /// </summary>
    internal static class TextTableDb
    {
        /// <summary>
        /// Stores the text as a new CustomText row and returns its id. A null text is stored as an
        /// empty one so the NOT NULL text column can be filled.
        /// </summary>
        public static int AddText(DbConnection connection, bool useDbIdentity, WcfCustomText text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            var textDb = new CustomTextDb(connection, useDbIdentity);
            if (!useDbIdentity)
                text.Id = 0;
            textDb.Add(text);
            return text.Id;
        }

        /// <summary>
        /// Writes the text over the CustomText row the stored row refers to (textColumn of the row
        /// with the id), adding one when the row has none. Returns the text id.
        /// </summary>
        public static int UpdateText(DbConnection connection, bool useDbIdentity, string table, string textColumn, string idColumn, object id, WcfCustomText text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            object stored = DbRowHelper.Scalar(connection, "SELECT [" + textColumn + "] FROM [" + table + "] WHERE [" + idColumn + "] = @id",
                DbRowHelper.V("@id", id is string ? SqlDbType.NVarChar : SqlDbType.Int, id));
            if (stored != null)
            {
                text.Id = Convert.ToInt32(stored);
                new CustomTextDb(connection, useDbIdentity).AddOrUpdate(text);
            }
            else
            {
                AddText(connection, useDbIdentity, text);
            }
            return text.Id;
        }

        /// <summary>
        /// The id of the CustomText row the stored row refers to, or null.
        /// </summary>
        public static int? GetTextId(DbConnection connection, string table, string textColumn, string idColumn, int id)
        {
            object stored = DbRowHelper.Scalar(connection, "SELECT [" + textColumn + "] FROM [" + table + "] WHERE [" + idColumn + "] = @id",
                DbRowHelper.V("@id", SqlDbType.Int, id));
            return stored == null ? (int?)null : Convert.ToInt32(stored);
        }

        /// <summary>
        /// Deletes the row and then the CustomText row it referred to.
        /// </summary>
        public static void DeleteRowAndText(DbConnection connection, string table, string textColumn, string idColumn, int id)
        {
            int? textId = GetTextId(connection, table, textColumn, idColumn, id);
            DbRowHelper.Delete(connection, table, DbRowHelper.V(idColumn, SqlDbType.Int, id));
            if (textId != null)
                new CustomTextDb(connection).Delete(textId.Value);
        }
    }
}
