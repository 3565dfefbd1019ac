using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for CustomText, the translated names the other tables refer to by ID.
    /// </summary>
    public class CustomTextDb : IDbUpdater<WcfCustomText>, IDbUpdaterBulk<WcfCustomText>
    {
        private static readonly string[] Languages = { "en", "fr", "de", "it", "pt", "es", "ja", "ko", "zh" };

        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new texts; otherwise a
        /// text without an ID gets the next free one.
        /// </summary>
        public CustomTextDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCustomText text)
        {
            if (!mUseDbIdentity && text.Id <= 0)
            {
                text.Id = new WcfCustomTextGetter(mDbConnection).GetMaxId() + 1;
            }
            using (var command = DalFactory.GetDbCommand("INSERT INTO CustomText (" + (mUseDbIdentity ? string.Empty : "ID, ") + "Localized, " + string.Join(", ", Languages) + ")\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@id, ") + "@localized, @" + string.Join(", @", Languages) + ");\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, text);
                if (mUseDbIdentity)
                {
                    text.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the texts with their own IDs.
        /// </summary>
        public void Add(List<WcfCustomText> texts)
        {
            var db = new CustomTextDb(mDbConnection, false);
            texts.ForEach(db.Add);
        }

        public void Update(WcfCustomText text)
        {
            var assignments = new List<string> { "Localized = @localized" };
            foreach (string language in Languages)
            {
                assignments.Add(language + " = @" + language);
            }
            using (var command = DalFactory.GetDbCommand("UPDATE CustomText SET " + string.Join(", ", assignments) + " WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, text);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the text when it is stored, else adds it.
        /// </summary>
        public void AddOrUpdate(WcfCustomText text)
        {
            if (text.Id > 0 && new WcfCustomTextGetter(mDbConnection).GetByPrimaryKey(text.Id) != null)
            {
                Update(text);
            }
            else
            {
                Add(text);
            }
        }

        public void Delete(int id)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM CustomText WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameters(DbCommand command, WcfCustomText text)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, text.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@localized", SqlDbType.Bit, text.Localized));
            command.Parameters.Add(DalFactory.GetDbParameter("@en", SqlDbType.NVarChar, text.en));
            command.Parameters.Add(DalFactory.GetDbParameter("@fr", SqlDbType.NVarChar, text.fr));
            command.Parameters.Add(DalFactory.GetDbParameter("@de", SqlDbType.NVarChar, text.de));
            command.Parameters.Add(DalFactory.GetDbParameter("@it", SqlDbType.NVarChar, text.it));
            command.Parameters.Add(DalFactory.GetDbParameter("@pt", SqlDbType.NVarChar, text.pt));
            command.Parameters.Add(DalFactory.GetDbParameter("@es", SqlDbType.NVarChar, text.es));
            command.Parameters.Add(DalFactory.GetDbParameter("@ja", SqlDbType.NVarChar, text.ja));
            command.Parameters.Add(DalFactory.GetDbParameter("@ko", SqlDbType.NVarChar, text.ko));
            command.Parameters.Add(DalFactory.GetDbParameter("@zh", SqlDbType.NVarChar, text.zh));
        }
    }
}
