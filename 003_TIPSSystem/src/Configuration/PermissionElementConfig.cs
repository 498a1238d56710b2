/*
 * Pairs a permission element with the access level assigned to it. Both values are saved as enum
 * name strings and parsed back ignoring case. DateTime and Operator are the constructor's values
 * and also the defaults when keys are missing.
 */
using System;
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
	public class PermissionElementConfig : ISerializer
	{
		public PermissionElement Element { get; set; }
        public PermissionLevel Level { get; set; }

        public PermissionElementConfig()
        {
            Element = PermissionElement.DateTime;
            Level = PermissionLevel.Operator;
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("Element", Element.ToString());
            serializer.Write("Level", Level.ToString());
        }

        public void Load(Serializer serializer)
        {
            // The stored text is parsed case-insensitively; text that names no enum member makes
            // Enum.Parse throw instead of using the default.
            Element = (PermissionElement)Enum.Parse(typeof(PermissionElement), serializer.Read("Element", PermissionElement.DateTime.ToString()), true);
            Level = (PermissionLevel)Enum.Parse(typeof(PermissionLevel), serializer.Read("Level", PermissionLevel.Operator.ToString()), true);
        }
    }
}
