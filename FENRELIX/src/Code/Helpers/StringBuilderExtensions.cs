using System;
using System.Text;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// Appends numbers to a StringBuilder without making strings, for text rebuilt every frame.
	/// padAmount left-pads the number with spaces to that many characters.
	/// </summary>
	public static class StringBuilderExtensions
	{
		public static StringBuilder Concat( this StringBuilder sb, int value, uint padAmount = 0 )
		{
			return AppendDigits( sb, value < 0 ? (ulong)( -(long)value ) : (ulong)value, value < 0, padAmount );
		}

		public static StringBuilder Concat( this StringBuilder sb, uint value, uint padAmount = 0 )
		{
			return AppendDigits( sb, value, false, padAmount );
		}

		/// <summary>
		/// Rounded to decimalPlaces, which are always all written: 3.5f with 2 gives "3.50".
		/// </summary>
		public static StringBuilder Concat( this StringBuilder sb, float value, uint decimalPlaces = 2, uint padAmount = 0 )
		{
			if ( float.IsNaN( value ) || float.IsInfinity( value ) )
				return sb.Append( value );

			double scale = Math.Pow( 10, decimalPlaces );
			double scaled = Math.Round( Math.Abs( (double)value ) * scale );
			ulong whole = (ulong)Math.Floor( scaled / scale );
			ulong fraction = (ulong)( scaled - whole * scale );
			AppendDigits( sb, whole, value < 0 && scaled > 0, padAmount );
			if ( decimalPlaces > 0 )
			{
				sb.Append( '.' );
				int start = sb.Length;
				AppendDigits( sb, fraction, false, 0 );
				sb.Insert( start, "0", (int)decimalPlaces - ( sb.Length - start ) );
			}
			return sb;
		}

		private static StringBuilder AppendDigits( StringBuilder sb, ulong value, bool negative, uint padAmount )
		{
			int start = sb.Length;
			do
			{
				sb.Append( (char)( '0' + (int)( value % 10 ) ) );
				value /= 10;
			}
			while ( value != 0 );
			if ( negative )
				sb.Append( '-' );
			while ( sb.Length - start < padAmount )
				sb.Append( ' ' );

			// The digits went in lowest first.
			for ( int i = start, j = sb.Length - 1; i < j; ++i, --j )
			{
				char c = sb[i];
				sb[i] = sb[j];
				sb[j] = c;
			}
			return sb;
		}
	}
}
