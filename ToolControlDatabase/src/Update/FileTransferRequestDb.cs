/*
 * Stores, queries and deletes file transfer requests in the FileTransferRequests table over a
 * shared DbConnection. Requests are written with an enum type stored as an int, a 0/1 download
 * flag and nullable name and time columns. The read methods rebuild requests from those columns
 * through one extractor and attach a device serial number supplied by the caller, which is not a
 * column of the table. GetTopPriority picks a single request by type and index order, and
 * DoesRequestExist lets callers check for a matching type and index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    public class FileTransferRequestDb : IDbUpdater<WcfFileTransferRequest>
    {
        private readonly DbConnection mDbConnection;

        public FileTransferRequestDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfFileTransferRequest request)
        {
            // ID is not among the inserted columns, so its value comes from the database.
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO FileTransferRequests
            (
                Type,
                TypeIndex,
                DownloadFromService,
                FileName,
                StartTime,
                EndTime
            )
            VALUES
            (
                @type,
                @typeIndex,
                @downloadFromService,
                @filename,
                @startTime,
                @endTime
            )", mDbConnection))
            {
                AddParameters(command, request);
                command.ExecuteNonQuery();
            }
        }

        private void AddParameters(DbCommand command, WcfFileTransferRequest request)
        {
            // The enum is stored as its integer value, and ExtractFromDataReader casts it back;
            // changing FileTypes numbering would change what stored rows mean.
            command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, (int) request.Type));
            command.Parameters.Add(DalFactory.GetDbParameter("@typeIndex", SqlDbType.Int, request.TypeIndex));
            // The bool is stored as an Int 1 or 0; the reader treats any nonzero value as true.
            command.Parameters.Add(DalFactory.GetDbParameter("@downloadFromService", SqlDbType.Int, request.DownloadFromService ? 1 : 0));
            // A null FileName, StartTime or EndTime becomes DBNull, and ExtractFromDataReader maps
            // DBNull back to null.
            command.Parameters.Add(DalFactory.GetDbParameter("@filename", SqlDbType.NVarChar, request.FileName ?? (object) DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime ?? (object)DBNull.Value));
        }

        /// <summary>
        /// Returns every request in the table without filtering; deviceSerialNumber is only copied
        /// onto each result.
        /// </summary>
        public List<WcfFileTransferRequest> GetListOfAll(string deviceSerialNumber)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM FileTransferRequests", mDbConnection))
            {
                var requests = new List<WcfFileTransferRequest>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        requests.Add(ExtractFromDataReader(dr,deviceSerialNumber));
                    }

                    return requests;
                }
            }
        }

        public WcfFileTransferRequest GetTopPriority(string deviceSerialNumber)
        {
            // Orders by Type ascending, then TypeIndex descending, and takes one row; for example,
            // rows (Type 1, Index 2), (1, 5) and (2, 9) yield (1, 5). Returns null when the table
            // is empty.
            using (var command = DalFactory.GetDbCommand(DalFactory.SelectTop(@"* FROM FileTransferRequests ORDER BY Type ASC, TypeIndex DESC","1") + ";", mDbConnection))
            {
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr,deviceSerialNumber);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// True when at least one row has this type and index pair.
        /// </summary>
        public bool DoesRequestExist(FileTypes type, int typeIndex)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT 1 FROM FileTransferRequests WHERE Type = @type AND TypeIndex = @typeIndex", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, (int) type));
                command.Parameters.Add(DalFactory.GetDbParameter("@typeIndex", SqlDbType.Int, typeIndex));

                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes by ID; an ID with no matching row deletes nothing.
        /// </summary>
        public void Delete(int id)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM FileTransferRequests WHERE ID = @targetID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Mirrors AddParameters: the int Type is cast back to FileTypes, a nonzero
        /// DownloadFromService becomes true, and DBNull in the nullable columns becomes null.
        /// </summary>
        private static WcfFileTransferRequest ExtractFromDataReader(DbDataReader dr, string deviceSerialNumber)
        {
            var request = new WcfFileTransferRequest
            {
                ID = Convert.ToInt32(dr["ID"]),
                Type = (FileTypes) Convert.ToInt32(dr["Type"]),
                TypeIndex = Convert.ToInt32(dr["TypeIndex"]),
                DownloadFromService = Convert.ToInt32(dr["DownloadFromService"]) != 0,
                FileName = Convert.IsDBNull(dr["FileName"])
                    ? null
                    : Convert.ToString(dr["FileName"]),
                StartTime = Convert.IsDBNull(dr["StartTime"])
                    ? (DateTime?) null
                    : Convert.ToDateTime(dr["StartTime"]),
                EndTime = Convert.IsDBNull(dr["EndTime"])
                    ? (DateTime?) null
                    : Convert.ToDateTime(dr["EndTime"]),
                SerialNumber = deviceSerialNumber
            };
            return request;
        }
    }
}
