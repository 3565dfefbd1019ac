/*
 * Carries a value of type T in a WCF message header. Setting Current adds the wrapped value to the
 * current operation's outgoing headers, which requires an active OperationContext. Reading Current
 * fetches it from the incoming headers by the same name and namespace, and gives null when there
 * is no context or the header cannot be read. The namespace is built per closed type from T's full
 * name, so each T travels under its own header.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ToolControlSystem
{
    [DataContract]
    public class GenericContext<T>
    {
        internal static string TypeName;
        internal static string TypeNamespace;

        [DataMember]
        public readonly T Value;

        static GenericContext()
        {
            TypeNamespace = "net.clr:" + typeof(T).FullName;
            TypeName = "GenericContext";
        }

        public GenericContext(T value) => Value = value;

        public GenericContext() : this(default(T)) { }

        public static GenericContext<T> Current
        {
            get
            {
                try
                {
                    return OperationContext.Current?.IncomingMessageHeaders.GetHeader<GenericContext<T>>(TypeName, TypeNamespace);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                MessageHeader<GenericContext<T>> customHeader = new MessageHeader<GenericContext<T>>(value);
                OperationContext.Current.OutgoingMessageHeaders.Add(customHeader.GetUntypedHeader(TypeName, TypeNamespace));
            }
        }
    }
}
