using System;

namespace Acapela.Core
{
    /// <summary>
    /// Defines the <see cref="StringValue" />
    /// Permissions
    /// </summary>
    public class StringValue
    {
        /// <summary>
        /// Defines the free tier
        /// </summary>
        public static readonly StringValue Primary = new StringValue("free");

        /// <summary>
        /// Defines the premium tier
        /// </summary>
        public static readonly StringValue Secondary = new StringValue("premium");

        #region Properties

        /// <summary>
        /// The type.
        /// </summary>
        internal string Value;

        #endregion Properties

        public StringValue(string value)
        {
            Value = value;
        }

        public static StringValue Parse(string value)
        {
            if (string.Equals(Primary.Value, value, StringComparison.OrdinalIgnoreCase))
            {
                return Primary;
            }

            return string.Equals(Secondary.Value, value, StringComparison.OrdinalIgnoreCase) ? Secondary : null;
        }

        public static StringValue FromString(string value)
        {
            return Parse(value);
        }
    }
}
