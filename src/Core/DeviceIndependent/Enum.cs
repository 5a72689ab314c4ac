/*
 * Looks up an enum member by name using reflection. Parse finds a public static field named value
 * on the enum type and returns that field's value, with optional case-insensitive matching. A
 * numeric string or a comma-separated list matches no field, so it throws instead of parsing.
 */
using System;
using System.Reflection;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.Core.DeviceIndependent
{
	/// <summary>
	/// Summary description for Enum.
	/// Provides a .NET CF equivalent to the missing .NET method: System.Enum.Parse()
	/// </summary>
	public abstract class Enum
	{
		public static object Parse( Type enumType, string value )
		{
			return Parse( enumType, value, false );
		}

		public static object Parse( Type enumType, string value, bool ignoreCase )
		{
			// A non-enum type is rejected before any lookup.
			if( !enumType.IsEnum )
			{
				throw new ArgumentException( "Type is not an enum." );
			}
			FieldInfo field;

			if( ignoreCase )
			{
				field = enumType.GetField( value, BindingFlags.IgnoreCase|BindingFlags.Static|BindingFlags.Public );
			}
			else
			{
				field = enumType.GetField( value, BindingFlags.Static|BindingFlags.Public );
			}

			// Any name with no matching field, including a wrong-case name when ignoreCase is
			// false, throws an ArgumentException.
			if( field == null )
			{
				throw new ArgumentException( "Requested value "+value+" was not found." );
			}

			// The field is static, so reflection ignores the object argument passed here.
			return field.GetValue( enumType );
		}
	}
}
