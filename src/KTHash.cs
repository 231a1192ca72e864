/*
 * Combines hash codes by multiplying by 23 and adding, starting from seed 17, so order matters:
 * Combine(1,2) is 9018 and Combine(2,1) is 9040. The fixed-argument forms match the sequence form.
 */
using UnityEngine;
using System.Collections.Generic;

public static class KTHash
{
	public static int Combine( IEnumerable<int> hashCodes )
	{
		int hash = 17;
		foreach( var hashCode in hashCodes ) {
			hash = hash * 23 + hashCode;
		}
		return hash;
	}

	public static int Combine( int a, int b )
	{
		int hash = 17;
		hash = hash * 23 + a;
		hash = hash * 23 + b;
		return hash;
	}

	public static int Combine( int a, int b, int c )
	{
		int hash = 17;
		hash = hash * 23 + a;
		hash = hash * 23 + b;
		hash = hash * 23 + c;
		return hash;
	}
}
