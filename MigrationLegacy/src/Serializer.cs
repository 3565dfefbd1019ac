/*
 * Saves a legacy data object as eight binary files in one directory and reads them back into a new
 * object. Both methods go through one shared formatter and the same file-name constants, one file
 * per list plus one for the serial number. The pairing must stay in step: each file is cast back
 * on reading to exactly the type written under that name. The binder attached to the formatter
 * limits which types reading may resolve. It admits primitives, strings, dates, lists and
 * nullables of allowed types, and any type from this assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace MigrationLegacy
{
    /// <summary>
    /// Provides all the serialization/deserialization methods for legacy data storage.
    /// </summary>
    public static class Serializer
    {
        #region Public methods

        /// <summary>
        /// Serializes the passed legacy data object out to the passed
        /// directory path as multiple .bin files.
        /// </summary>
        public static void WriteToFiles(LegacyClasses.LegacyData data, string directoryPath)
        {
            // CreateDirectory also creates any missing parent directories, so a nested path that
            // does not exist yet is accepted.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            //Write all Objects to file...
            using (Stream stream = File.Open(Path.Combine(directoryPath, COLOR_FILE_NAME), FileMode.Create))
            {
                // FileMode.Create truncates an existing file, so each write replaces earlier
                // content. If a later Serialize throws, the files before it are already rewritten
                // and the ones after keep their old content.
                mFormatter.Serialize(stream, data.ColorList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, TRAINED_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.DrawerTrainedDataList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, PALLET_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.PalletList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, POCKET_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.PocketList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, TOOL_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.ToolList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, REGIONS_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.RegionList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, MAINTENANCE_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.MaintenanceList);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, SN_FILE_NAME), FileMode.Create))
            {
                mFormatter.Serialize(stream, data.SerialNumber);
            }
        }

        /// <summary>
        /// Deserializes a legacy data object from a collection of .bin files
        /// in the passed directory.
        /// </summary>
        public static LegacyClasses.LegacyData ReadFromFiles(string directoryPath)
        {
            // Every property is filled in from its own file, and no file is optional.
            LegacyClasses.LegacyData data = new LegacyClasses.LegacyData();

            // FileMode.Open throws if the file is absent, so one missing file out of eight ends
            // the read with an exception and no object is returned.
            using (Stream stream = File.Open(Path.Combine(directoryPath, COLOR_FILE_NAME), FileMode.Open))
            {
                // The cast must match what WriteToFiles stored under this name, or an
                // InvalidCastException is thrown after the file has been read.
                data.ColorList = (List<LegacyClasses.Color>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, TRAINED_FILE_NAME), FileMode.Open))
            {
                data.DrawerTrainedDataList = (List<LegacyClasses.DrawerTrainedData>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, PALLET_FILE_NAME), FileMode.Open))
            {
                data.PalletList = (List<LegacyClasses.Pallet>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, POCKET_FILE_NAME), FileMode.Open))
            {
                data.PocketList = (List<LegacyClasses.Pocket>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, TOOL_FILE_NAME), FileMode.Open))
            {
                data.ToolList = (List<LegacyClasses.Tool>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, REGIONS_FILE_NAME), FileMode.Open))
            {
                data.RegionList = (List<LegacyClasses.ToolRegion>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, MAINTENANCE_FILE_NAME), FileMode.Open))
            {
                data.MaintenanceList = (List<LegacyClasses.CombinedMaintenance>)mFormatter.Deserialize(stream);
            }
            using (Stream stream = File.Open(Path.Combine(directoryPath, SN_FILE_NAME), FileMode.Open))
            {
                data.SerialNumber = (string)mFormatter.Deserialize(stream);
            }

            return data;
        }
        #endregion

        /// <summary>
        /// Admits only the types the migration files hold: this assembly's legacy classes, the
        /// lists they are kept in and the plain data types of their fields.
        /// </summary>
        private sealed class LegacyTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false an unresolvable name yields null, which is then reported
                // by the same SerializationException as a type that resolves but is not admitted.
                Type type = Type.GetType($"{typeName}, {assemblyName}", false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException($"Type {typeName} is not allowed in a migration file");
                }

                return type;
            }

            /// <summary>
            /// Works recursively. For List&lt;Color&gt;, the constructed generic branch checks the
            /// definition List&lt;&gt; and the argument Color, which lies in this assembly, so it
            /// passes. For int[] the element int is primitive. Dictionary&lt;string,int&gt; fails
            /// because Dictionary&lt;,&gt; is not listed.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // The definition check is needed because GetGenericTypeDefinition on an open
                // definition returns the same type, which would recurse without end.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                }

                // List<> and Nullable<> are matched here only as open definitions reached from the
                // generic branch above. The assembly test admits every type defined alongside
                // Serializer.
                return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(Nullable<>)
                       || type == typeof(List<>) || type.Assembly == typeof(Serializer).Assembly;
            }
        }

        #region Declerations
        private const string COLOR_FILE_NAME = "colors.bin";
        private const string TRAINED_FILE_NAME = "trained.bin";
        private const string PALLET_FILE_NAME = "pallets.bin";
        private const string POCKET_FILE_NAME = "pockets.bin";
        private const string TOOL_FILE_NAME = "tools.bin";
        private const string REGIONS_FILE_NAME = "regions.bin";
        private const string MAINTENANCE_FILE_NAME = "maintenance.bin";
        /// <summary>
        /// The only file name visible outside this class; the other seven are private.
        /// </summary>
        public const string SN_FILE_NAME = "sn.bin";
        /// <summary>
        /// One static instance serves both methods, so the binder set here applies to every
        /// Deserialize call in ReadFromFiles.
        /// </summary>
        private static BinaryFormatter mFormatter = new BinaryFormatter { Binder = new LegacyTypeBinder() };
        #endregion
    }
}
