/*
 * Describes one validation failure on an item: which field broke which rule, the offending value,
 * and, for uniqueness failures, the ID of the item that already holds that value. It also renders
 * the failure as log, display or short text. The constructors that take an owner ID always set the
 * type to NotUnique. The tag-collision constructor also fixes the field to Tag, which is the
 * combination IsTagCollision tests for. LogInfo, GetNotUniqueInfoString and ToDisplayString use
 * that combination to decide whether owner and collision data appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    [DataContract]
    public class ValidationError
    {
        private ValidationError() { }

        public ValidationError(int itemId, ValidationErrorTypes type, FieldTypes field, string violationValue = null, string details = null)
        {
            ItemId = itemId;
            Type = type;
            Field = field;
            Details = details;
            ViolationValue = violationValue;
        }

        /// <summary>
        /// Uniqueness failure: Type is forced to NotUnique, so UniqueOwnerId appears in the LogInfo
        /// and GetNotUniqueInfoString output.
        /// </summary>
        public ValidationError(int itemId, FieldTypes field, int uniqueOwnerId, string violationValue, string details = null)
        {
            ItemId = itemId;
            Type = ValidationErrorTypes.NotUnique;
            Field = field;
            UniqueOwnerId = uniqueOwnerId;
            ViolationValue = violationValue;
            Details = details;
        }

        /// <summary>
        /// Tag collision: forces NotUnique on FieldTypes.Tag so IsTagCollision is true, and leaves
        /// Details null.
        /// </summary>
        public ValidationError(int itemId, TagCollisionTypes collisionType, int uniqueOwnerId, string violationValue)
        {
            ItemId = itemId;
            Type = ValidationErrorTypes.NotUnique;
            Field = FieldTypes.Tag;
            TagCollisionType = collisionType;
            UniqueOwnerId = uniqueOwnerId;
            ViolationValue = violationValue;
        }

        [DataMember]
        public ValidationErrorTypes Type { get; set; }

        [DataMember]
        public FieldTypes Field { get; set; }

        [DataMember]
        public string Details { get; set; }

        [DataMember]
        public int ItemId { get; set; }

        [DataMember]
        public int UniqueOwnerId { get; set; }

        [DataMember]
        public string ViolationValue { get; set; }

        [DataMember]
        public TagCollisionTypes TagCollisionType { get; set; }

        private bool IsTagCollision => Type == ValidationErrorTypes.NotUnique
                                       && Field == FieldTypes.Tag;

        /// <summary>
        /// Builds one log line. For example, a tag collision on item 5 owned by item 7 gives
        /// "ItemId=5 NotUnique Tag tagCollision=&lt;collision&gt; owner=7 &lt;details&gt; value
        /// &lt;value&gt;". A null Details, or a type other than NotUnique, leaves its slot empty,
        /// so the line gets extra spaces.
        /// </summary>
        public string LogInfo()
        {
            var logInfo = new List<string>();

            if (IsTagCollision)
            {
                logInfo.Add($"tagCollision={TagCollisionType}");
            }

            if (Type == ValidationErrorTypes.NotUnique)
            {
                logInfo.Add($"owner={UniqueOwnerId}");
            }

            var notUniqueInfo = string.Join(" ", logInfo);

            return string.Format("{0}={1} {2} {3} {4} {5} value {6}",
                nameof(ItemId), ItemId, Type, Field, notUniqueInfo, Details, ViolationValue);
        }

        /// <summary>
        /// Returns "(&lt;collision&gt;=&lt;owner&gt;)" for tag collisions, "(&lt;owner&gt;)" for
        /// other NotUnique errors and an empty string otherwise. ToDisplayString appends it
        /// directly after the error type.
        /// </summary>
        public string GetNotUniqueInfoString()
        {
            if (IsTagCollision)
            {
                return $"({TagCollisionType}={UniqueOwnerId})";
            }

            if (Type == ValidationErrorTypes.NotUnique)
            {
                return $"({UniqueOwnerId})";
            }

            return String.Empty;
        }

        public string ToDisplayString()
        {
            // As no standard format is defined for method Enum.ToString, its output has changed between
            // .NET releases. To ensure equal results the output is queried from the TypeConverter.
            return String.Format("{0} ({1}): {2}{3}\n{4}   {5} ({6}/{7}/{8})"
                                 , TypeDescriptor.GetConverter(typeof(FieldTypes)).ConvertToString(Field)
                                 , ViolationValue
                                 , TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(Type)
                                 , GetNotUniqueInfoString()
                                 , string.IsNullOrEmpty(Details) ? string.Empty : "   " + Details + "\n"
                                 , GUIStrings.ErrorCode
                                 , (int)Field
                                 , (int)Type
                                 , ItemId);
        }

        /// <summary>
        /// Compact form that uses the enum names directly, e.g. "F=Tag;T=NotUnique;V=abc;I=5".
        /// </summary>
        public string ToShortString()
        {
            return string.Format("F={0};T={1};V={2};I={3}", Field, Type, ViolationValue, ItemId);
        }
    }
}
