/*
 * String-keyed bag of event data. GetValue copies a value only when its runtime type is exactly T,
 * or when it is null and T is nullable, and reports whether it did.
 */
using System.Collections.Generic;
using System;


public class GameEventArgs : Dictionary<string, object>
{
    public GameEventArgs() 
	{
	}

	public bool GetValue<T>( string name, ref T valueDestination )
	{
		object rawValue;
		if( !TryGetValue( name, out rawValue ) )
		{
			return false;
		}

		if( rawValue == null )
		{
			if( Nullable.GetUnderlyingType( typeof( T ) ) == null )
			{
				return false;
			}
		} 
		else if( rawValue.GetType() != typeof( T))
		{
			return false;
		}

		valueDestination = (T)rawValue;
		return true;
	}
}
