/*
 * Marks a property with an integer member id for MessagePack serialization and carries a
 * nil-handling setting that defaults to MemberDefault. The attribute applies only to properties,
 * at most once each, and is inherited. Id is fixed at construction, while NilImplication can be
 * changed through a named argument.
 */
using System;

namespace Cymetec.Platform.MessagePack
{
    [AttributeUsage(AttributeTargets.Property,
                    AllowMultiple = false,
                    Inherited     = true)]
    public class MessagePackMemberAttribute : Attribute
    {
        #region Constructors and Destructors

        public MessagePackMemberAttribute(int id)
        {
            this.id = id;
            this.NilImplication = NilImplication.MemberDefault;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public int Id
        {
            get
            {
                return id;
            }
        }

        public NilImplication NilImplication
        {
            get;
            set;
        }

        #endregion Public Properties

        #region Fields

        private readonly int id;

        #endregion Fields
    }

}
