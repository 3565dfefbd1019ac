/*
 * Loads verification definitions from the Verifications table with their joined custom text, and
 * maps each row to a WcfVerification. GetByName narrows the query to a single name.
 * ExtractFromDataReader reads from the custom text getter created during join setup, so that setup
 * must run before any row is extracted.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public class WcfVerificationGetter : AbstractGetter<WcfVerification>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;

        public override string Table
        {
            get { return "Verifications"; }
        }

        protected override string LocalAlias
        {
            get { return "v"; }
        }

        protected override List<string> ColumnNames { get; } =
            new List<string>
            {
                "ID",
                "Name",
                "Description",
                "ImageUpdated",
                "SoundUpdated",
                "DualUserVerify"
            };

        public WcfVerificationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The custom text is matched to this row's CustomTextID.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.CustomTextID");
            return new List<IQueryBuilder> { mWcfCustomTextGetter };
        }

        public WcfVerification GetByName(string name)
        {
            // A null name is bound as an empty string, so it matches only rows with an empty name.
            // No match returns null, and several matches return the first row the query yields.
            return Get(GetDbQuery(new List<string> { $"{Alias}.Name = @name" }),
                    new List<DbParameter> { DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty) }).FirstOrDefault();
        }

        public override WcfVerification ExtractFromDataReader(DbDataReader dr)
        {
            // A row with a null ID gives null rather than a verification.
            if (ReadNullableInt(dr, "ID") is int id)
            {
                // ImageUpdated and SoundUpdated stay null when their columns are null.
                return new WcfVerification
                {
                    Id = id,
                    Name = ReadString(dr, "Name"),
                    Description = ReadString(dr, "Description"),
                    ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                    SoundUpdated = ReadNullableDateTime(dr, "SoundUpdated"),
                    CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
                    DualUserVerify = ReadBoolean(dr, "DualUserVerify")
                };
            }
            return null;
        }
    }
}
