/*
 * A two-part numeric modifier: Apply scales by 1 + mul and then adds add, and TryParse reads the
 * same form from text.
 */
using System;
using UnityEngine;

[Serializable] public struct Mod
{
	public float mul;
	public float add;

	public Mod( float mul, float add )
	{
		this.mul = mul;
		this.add = add;
	}

	/// <summary>
	/// Mod(0.5, 2) turns 10 into 17, and its negation turns 10 into 3.
	/// </summary>
	public float Apply( float val0 )
	{
		return val0*(1f+mul) + add;
	}

	public static float operator *( float lhs, Mod rhs )
	{
		return rhs.Apply( lhs );
	}

	public static Mod operator -( Mod lhs )
	{
		return new Mod( -lhs.mul, -lhs.add );
	}

	public Mod Scale( float coef )
	{
		return new Mod( mul*coef, add*coef );
	}

	public override string ToString ()
	{
		return string.Format("[*{0} +{1}]", mul, add);
	}

	/// <summary>
	/// Reads "*0.5+2" as mul 0.5 and add 2, "*-0.5" as mul -0.5 because a sign right after *
	/// belongs to mul, and "5" as add 5; add parses only as a whole number, and the result is true
	/// if either part parsed.
	/// </summary>
	public bool TryParse( string str )
	{
		int iPlus = str.IndexOf('+');
		int iMinus = str.IndexOf('-');
		int iStar = str.IndexOf('*');
		if ( iPlus == -1 && iMinus != -1 )
			iPlus = iMinus;
		if ( iPlus == iStar+1 )
			iPlus = -1;
		bool success = false;
		if ( iStar != -1 )
		{
			string subStar = iPlus > iStar ? str.Substring( iStar+1, iPlus-iStar-1 ) : str.Substring( iStar+1 );
			float mul;
			if ( float.TryParse(subStar, out mul) )
			{
				this.mul = mul;
				success = true;
			}
			else
				this.mul = 0f;

			if ( iPlus != -1 )
			{
				string subAdd = str.Substring( iPlus );
				int add;
				if ( int.TryParse( subAdd, out add ))
				{
					this.add = add;
					success = true;
				}
			}
			else
				this.add = 0f;
		}
		else
		{
			mul = 0f;
			int add;
			if ( int.TryParse( str, out add ))
			{
				this.mul = 0f;
				this.add = add;
				success = true;
			}
		}
		return success;
	}

	public static Mod zero = new Mod( 0f, 0f );
}
