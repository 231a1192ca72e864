/*
 * Static geometry helpers that work in Unity's XZ plane, in plain 2D vectors and in the GameVec
 * plane: range remapping, angle wrapping and conversion, point-to-line distances, segment-circle
 * crossings, rotated rectangles and overlap tests. Bounds travel as Vector4 intervals (min x, max
 * x, min y, max y) that ExtendSAT widens and SATCollisionTest compares, and the rectangle tests
 * combine these with circle tests. Raycast_MovingCircle_Grid joins them: it sweeps a rectangle
 * along the move, keeps the nearest blocked grid cell, then narrows the stopping distance by
 * binary search. The unit-circle tables are built once during static initialization.
 */
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class MathUtils
{
	/// <summary>
	/// Both generators read this during static initialization, so it must stay declared above the
	/// two tables, since static initializers run in text order; changing it later does not rebuild
	/// them.
	/// </summary>
	public static int kNumNormalizedCircleFast = 64;
	public static Vector2[] NormalizedCircleFast = GenNormalizedCircleFast();
	public static Vector3[] NormalizedCircleFastXZ = GenNormalizedCircleFastXZ();

	public const float Sqrt2Half = 0.70710678118654752440084436210485f;
	public const float Sqrt2Third = 0.47140452079103168293389624140324f;
	public const float PI2 = Mathf.PI*2f;

	/// <summary>
	/// Headings come from Atan2(x, z), measured from +z. Sin(π/2 - diff) equals Cos(diff), so the
	/// unnormalized bisector is scaled by dist / Cos(diff). Example: a = +x and b = +z give ab
	/// (0.5, 0, 0.5), diff π/4 and joint (0.707·dist, 0, 0.707·dist).
	/// </summary>
	public static Vector3 CalcJointTrig( Vector3 a, Vector3 b, float dist )
	{
		a.Normalize();
		b.Normalize();
		Vector3 ab = (a+b)*0.5f;
		float h0 = Mathf.Atan2( ab.x, ab.z );
		float h1 = Mathf.Atan2( b.x, b.z );
		float diff = h0 - h1;
		if ( diff < 0f )
			diff += PI2;
		float diff2 = (0.5f*Mathf.PI)-diff;
		float ratio = dist / Mathf.Sin( diff2 );
		Vector3 joint = ab*ratio;
		return joint;
	}

	/// <summary>
	/// bNormal is b turned a quarter turn in XZ, and scaling the unit bisector by dist / dot makes
	/// the result's dot with bNormal equal dist. Example: a = +x and b = +z give dot -0.707 and
	/// joint (-dist, 0, -dist). Opposite a and b make ab and dot zero, leaving no finite result.
	/// </summary>
	public static Vector3 CalcJoint( Vector3 a, Vector3 b, float dist )
	{
		a.Normalize();
		b.Normalize();
		Vector3 ab = (a+b)*0.5f;
		ab.Normalize();
		Vector3 bNormal = new Vector3( -b.z, 0f, b.x );
		float dot = Vector3.Dot( ab, bNormal );
		float ratio = dist / dot;
		Vector3 joint = ab*ratio;
		return joint;
	}

	/// <summary>
	/// 15 in [10, 20] gives 0.5; inputs outside the range give values below 0 or above 1, and equal
	/// min0 and max0 divide by zero.
	/// </summary>
	public static float ToRatio( float val, float min0, float max0 )
	{
		float val1 = (val-min0) / (max0-min0);
		return val1;
	}
	
	public static float ToRatio01( float val, float min0, float max0 )
	{
		float val1 = (val-min0) / (max0-min0);
		return Mathf.Clamp01( val1 );
	}

	/// <summary>
	/// Inverse of ToRatio without clamping: 0.5 between 10 and 20 gives 15.
	/// </summary>
	public static float FromRatio( float val, float min0, float max0 )
	{
		return min0 + val*(max0-min0);
	}
	
	/// <summary>
	/// 15 in [10, 20] onto [0, 100] gives 50; a reversed target [100, 0] maps 12 to 80.
	/// </summary>
	public static float Transform( float val, float min0, float max0, float min1, float max1 )
	{
		float ratio = (val-min0) / (max0-min0);
		float val1 = (max1-min1)*ratio + min1;
		return val1;
	}

	/// <summary>
	/// Clamping the ratio first keeps the result inside the target range: 25 in [10, 20] onto [0,
	/// 100] gives 100, not 150.
	/// </summary>
	public static float TransformClamped( float val, float min0, float max0, float min1, float max1 )
	{
		float ratio = (val-min0) / (max0-min0);
		ratio = Mathf.Clamp01( ratio );
		float val1 = (max1-min1)*ratio + min1;
		return val1;
	}

	/// <summary>
	/// Adds or subtracts whole turns until theta lies in [-π, π], with both ends kept; each pass
	/// moves one turn, so the pass count grows with the distance outside the range.
	/// </summary>
	public static float Anglify_NPI_PI( float theta )
	{
		while ( theta < -Mathf.PI )
			theta += PI2;
		while ( theta > Mathf.PI )
			theta -= PI2;
		return theta;
	}
	
	public static float Anglify_0_2PI( float theta )
	{
		while ( theta < 0f )
			theta += PI2;
		while ( theta > PI2 )
			theta -= PI2;
		return theta;
	}
	
	/// <summary>
	/// Degree version: 190 becomes -170, and -540 stops at -180.
	/// </summary>
	public static float Anglify_N180_180( float theta )
	{
		while ( theta < -180f )
			theta += 360f;
		while ( theta > 180f )
			theta -= 360f;
		return theta;
	}

	/// <summary>
	/// Theta is in radians from +x toward +y; GameVecToAngleRad reverses it, returning a value
	/// between -π and π.
	/// </summary>
	public static GameVec AngleToGameVec( float theta, float radius )
	{
		return new GameVec( radius*Mathf.Cos(theta), radius*Mathf.Sin(theta) );
	}

	public static float GameVecToAngleRad( GameVec vec )
	{
		return Mathf.Atan2( vec.y, vec.x );
	}

	public static float GameVecToAngleDeg( GameVec vec )
	{
		return Mathf.Atan2( vec.y, vec.x )*Mathf.Rad2Deg;
	}

	// Not really needed since Vector2 and Vector3 have native functions for this.
	public static float Vector2ToAngleRad( Vector2 vec )
	{
		return Mathf.Atan2( vec.y, vec.x );
	}

	public static float Vector2ToAngleDeg( Vector2 vec )
	{
		return Mathf.Atan2( vec.y, vec.x )*Mathf.Rad2Deg;
	}

	/// <summary>
	/// z serves as the second axis, so the angle runs from +x toward +z, matching AngleToVectorXZ.
	/// </summary>
	public static float Vector3ToAngleRad( Vector3 vec )
	{
		return Mathf.Atan2( vec.z, vec.x );
	}

	public static float Vector3ToAngleDeg( Vector3 vec )
	{
		return Mathf.Atan2( vec.z, vec.x )*Mathf.Rad2Deg;
	}

	public static Vector2 AngleToVectorXY2( float theta, float radius )
	{
		return new Vector2( radius*Mathf.Cos(theta), radius*Mathf.Sin(theta) );
	}

	public static Vector3 AngleToVectorXZ( float theta, float radius )
	{
		return new Vector3( radius*Mathf.Cos(theta), 0f, radius*Mathf.Sin(theta) );
	}

	/// <summary>
	/// Entry i is at angle 2π·i/(count-1), so with 64 entries the step is 2π/63 and the first and
	/// last entries both point along +x.
	/// </summary>
	private static Vector2[] GenNormalizedCircleFast()
	{
		Vector2[] vecs = new Vector2[kNumNormalizedCircleFast];
		for ( int i = 0; i < kNumNormalizedCircleFast; i++ )
		{
			float ratio = ((float)i) / ((float)(kNumNormalizedCircleFast-1));
			float theta = PI2*ratio;
			vecs[i] = new Vector2( Mathf.Cos(theta), Mathf.Sin(theta) );
		}
		return vecs;
	}

	private static Vector3[] GenNormalizedCircleFastXZ()
	{
		Vector3[] vecs = new Vector3[kNumNormalizedCircleFast];
		for ( int i = 0; i < kNumNormalizedCircleFast; i++ )
		{
			float ratio = ((float)i) / ((float)(kNumNormalizedCircleFast-1));
			float theta = PI2*ratio;
			vecs[i] = new Vector3( Mathf.Cos(theta), 0f, Mathf.Sin(theta) );
		}
		return vecs;
	}

	/*
	Range from 0 to 1.
	*/
	public static float SawTooth( float time )
	{
		// Away from whole numbers this equals the fractional part of time: at 1.75, tan is -1, so
		// -Atan(-1)/π + 0.5 gives 0.75.
		float theta = -1f/Mathf.PI * Mathf.Atan( 1f / Mathf.Tan(time*Mathf.PI) ) + 0.5f;
		return theta;
	}

	/// <summary>
	/// Gives [1, 2, 3] for three ints and [] for an empty list; a null list, or a null element of a
	/// reference type, throws.
	/// </summary>
	public static string StringifyList<T>( List<T> list )
	{
		StringBuilder builder = new StringBuilder();
		builder.Append( "[" );
		for ( int i = 0; i < list.Count; i++ )
		{
			if ( i > 0 )
				builder.Append( ", " );
			builder.Append( list[i].ToString() );
		}
		builder.Append( "]" );
		return builder.ToString();
	}
	
	/// <summary>
	/// Subtracts the component of point-lineA along the unit direction and returns the length of
	/// the rest. Example: point (5, 3) and line (0, 0)-(10, 0) give distInLine 5, remainder (0, 3)
	/// and distance 3. Equal endpoints make lineMag zero, leaving no finite direction.
	/// </summary>
	public static float DistPointToLine( Vector2 point, Vector2 lineA, Vector2 lineB )
	{
		Vector2 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector2 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector2 b = point-lineA;
		float distInLine = Vector2.Dot( b, normal );

		// Find the perpendicular remainder.
		Vector2 c = b - normal*distInLine;
		float dist = c.magnitude;
		return dist;
	}

	/// <summary>
	/// Projections before lineA or past lineB fall back to the distance from that endpoint: point
	/// (12, 0) against (0, 0)-(10, 0) gives 2.
	/// </summary>
	public static float DistPointToLineSegmentSoft( Vector2 point, Vector2 lineA, Vector2 lineB )
	{
		Vector2 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector2 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector2 b = point-lineA;
		float distInLine = Vector2.Dot( b, normal );
		if ( distInLine < 0f )
			return b.magnitude;
		else if ( distInLine > lineMag )
			return (point-lineB).magnitude;
		else
		{
			// Find the perpendicular remainder.
			Vector2 c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
	}

	/// <summary>
	/// Projections outside the segment return float.MaxValue instead; the strict &lt; treats a
	/// point projecting exactly onto lineB as outside, unlike the GameVec overload's &lt;=.
	/// </summary>
	public static float DistPointToLineSegmentHard( Vector2 point, Vector2 lineA, Vector2 lineB )
	{
		Vector2 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector2 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector2 b = point-lineA;
		float distInLine = Vector2.Dot( b, normal );
		if ( distInLine >= 0f && distInLine < lineVec.magnitude )
		{
			// Find the perpendicular remainder.
			Vector2 c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
		return float.MaxValue;
	}

	public static float DistPointToLine( Vector3 point, Vector3 lineA, Vector3 lineB )
	{
		Vector3 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector3 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector3 b = point-lineA;
		float distInLine = Vector3.Dot( b, normal );

		// Find the perpendicular remainder.
		Vector3 c = b - normal*distInLine;
		float dist = c.magnitude;
		return dist;
	}

	public static float DistPointToLineSegmentSoft( Vector3 point, Vector3 lineA, Vector3 lineB )
	{
		Vector3 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector3 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector3 b = point-lineA;
		float distInLine = Vector3.Dot( b, normal );
		if ( distInLine < 0f )
			return b.magnitude;
		else if ( distInLine > lineMag )
			return (point-lineB).magnitude;
		else
		{
			// Find the perpendicular remainder.
			Vector3 c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
	}

	public static float DistPointToLineSegmentHard( Vector3 point, Vector3 lineA, Vector3 lineB )
	{
		Vector3 lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		Vector3 normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		Vector3 b = point-lineA;
		float distInLine = Vector3.Dot( b, normal );
		if ( distInLine >= 0f && distInLine < lineVec.magnitude )
		{
			// Find the perpendicular remainder.
			Vector3 c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
		return float.MaxValue;
	}

	public static float DistPointToLine( GameVec point, GameVec lineA, GameVec lineB )
	{
		GameVec lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		GameVec normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		GameVec b = point-lineA;
		float distInLine = GameVec.Dot( b, normal );

		// Find the perpendicular remainder.
		GameVec c = b - normal*distInLine;
		float dist = c.magnitude;
		return dist;
	}

	public static float DistPointToLineSegmentSoft( GameVec point, GameVec lineA, GameVec lineB )
	{
		GameVec lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		GameVec normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		GameVec b = point-lineA;
		float distInLine = GameVec.Dot( b, normal );
		if ( distInLine < 0f )
			return b.magnitude;
		else if ( distInLine > lineMag )
			return (point-lineB).magnitude;
		else
		{
			// Find the perpendicular remainder.
			GameVec c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
	}

	public static float DistPointToLineSegmentHard( GameVec point, GameVec lineA, GameVec lineB )
	{
		GameVec lineVec = lineB-lineA;
		float lineMag = lineVec.magnitude;
		GameVec normal = lineVec / lineMag;

		// Dot product gives the projection onto the line.
		GameVec b = point-lineA;
		float distInLine = GameVec.Dot( b, normal );
		if ( distInLine >= 0f && distInLine <= lineVec.magnitude )
		{
			// Find the perpendicular remainder.
			GameVec c = b - normal*distInLine;
			float dist = c.magnitude;
			return dist;
		}
		return float.MaxValue;
	}

	/*
	Edits the game coordinate in a way where the Coord function resolves to a very pleasant Coord value.
	*/
	public static GameVec PullInGameVecsSoCoordRoundingIsUnderRange( GameVec A, GameVec B, float range )
	{
		// This function just keeps pulling the edited vector
		Coord2 coord = KTTransform.GameToCoord( B );
		// The target is the game position that B's rounded grid coordinate maps back to, measured
		// from A, not B itself.
		GameVec floatVec = KTTransform.CoordToGame( coord ) - A;

		// B steps toward A by 0.25 at most 100 times, 25 units in all; if it is already within
		// range B returns unchanged, and if the steps run out the last B is returned regardless.
		float inc = 0.25f;
		GameVec unit = (A-B).normalized * inc;
		float dist = floatVec.magnitude;
		for ( int iter = 0; dist > range && iter < 100; iter++ )
		{
			B += unit;
			coord = KTTransform.GameToCoord( B );
			floatVec = KTTransform.CoordToGame( coord ) - A;
			dist = floatVec.magnitude;
		}
		return B;
	}

	/// <summary>
	/// Only crossings within the segment count, so a segment lying wholly inside the circle returns
	/// false.
	/// </summary>
	public static bool LineIntersectsCircle( GameVec circleCenter, float circleRadius, GameVec lineStart, GameVec lineEnd )
	{
		Vector3 p0,p1;
		int intersections = FindLineCircleIntersections( new Vector3(circleCenter.x, circleCenter.y),
														circleRadius,
														new Vector3(lineStart.x, lineStart.y),
														new Vector3(lineEnd.x, lineEnd.y),
														out p0, out p1 );
		return intersections > 0;
	}

	/// <summary>
	/// Where the segment point1-point2 crosses the circle, in x and y: returns 0, 1 or 2 and fills
	/// that many points, the one nearer point1 first.
	/// </summary>
	public static int FindLineCircleIntersections( Vector3 center, float radius, Vector3 point1, Vector3 point2, out Vector3 intersection1, out Vector3 intersection2 )
	{
		intersection1 = Vector3.zero;
		intersection2 = Vector3.zero;
		float dx = point2.x - point1.x;
		float dy = point2.y - point1.y;
		// Putting point1 + t·(dx, dy) into the circle equation gives a·t² + b·t + c = 0, with t in
		// [0, 1] on the segment; a near-zero a means coincident endpoints, and a negative det
		// means a miss.
		float a = dx * dx + dy * dy;
		float b = 2 * (dx * (point1.x - center.x) + dy * (point1.y - center.y));
		float c = (point1.x - center.x) * (point1.x - center.x) + (point1.y - center.y) * (point1.y - center.y) - radius * radius;
		float det = b * b - 4 * a * c;
		if (a <= 0.0000001f || det < 0)
			return 0;
		float sq = Mathf.Sqrt(det);
		int count = 0;
		// Example: the unit circle at the origin and segment (-2, 0)-(2, 0) give a 16, b -16, c 3
		// and det 64, so t is 0.25 and 0.75 and the points are (-1, 0) and (1, 0).
		foreach (float t in new float[] { (-b - sq) / (2 * a), (-b + sq) / (2 * a) })
		{
			// A zero det yields one tangent point twice, so the second root is skipped.
			if (t < 0f || t > 1f || (count == 1 && det == 0))
				continue;
			Vector3 p = new Vector3(point1.x + t * dx, point1.y + t * dy);
			if (count++ == 0) intersection1 = p; else intersection2 = p;
		}
		return count;
	}

	/// <summary>
	/// Corners rotate about the center by theta radians, counter-clockwise with y up, in walking
	/// order so that consecutive entries share an edge, as RectContainsPoint needs.
	/// </summary>
	public static GameVec[] RotatedRectCorners( Rect r, float theta )
	{
		GameVec[] corners = new GameVec[4];

		float px = r.center.x;
		float py = r.center.y;
		float cosAngle = Mathf.Cos( theta );
		float sinAngle = Mathf.Sin( theta );
		float x, y, dx, dy, rotatedX, rotatedY;

		x  = r.xMax; y  = r.yMax;
		dx = x - px; dy = y - py;
		rotatedX = dx * cosAngle - dy * sinAngle;
		rotatedY = dx * sinAngle + dy * cosAngle;
		x  = rotatedX + px; y = rotatedY + py;
		corners[0] = new GameVec( x, y );

		x  = r.xMax; y  = r.yMin;
		dx = x - px; dy = y - py;
		rotatedX = dx * cosAngle - dy * sinAngle;
		rotatedY = dx * sinAngle + dy * cosAngle;
		x  = rotatedX + px; y = rotatedY + py;
		corners[1] = new GameVec( x, y );

		x  = r.xMin; y  = r.yMin;
		dx = x - px; dy = y - py;
		rotatedX = dx * cosAngle - dy * sinAngle;
		rotatedY = dx * sinAngle + dy * cosAngle;
		x  = rotatedX + px; y = rotatedY + py;
		corners[2] = new GameVec( x, y );

		x  = r.xMin; y  = r.yMax;
		dx = x - px; dy = y - py;
		rotatedX = dx * cosAngle - dy * sinAngle;
		rotatedY = dx * sinAngle + dy * cosAngle;
		x  = rotatedX + px; y = rotatedY + py;
		corners[3] = new GameVec( x, y );

		return corners;
	}

	/// <summary>
	/// Uses only corners 0, 1 and 2, which must be consecutive: inside means the projections onto
	/// edges 0→1 and 1→2 both lie between 0 and the squared edge length, ends included. Example:
	/// corners (2, 1), (2, 0), (0, 0) and point (1, 0.5) give 0.5 of 1 and 2 of 4, so true.
	/// </summary>
	public static bool RectContainsPoint( GameVec[] rect, GameVec point )
	{
		GameVec AB = rect[1]-rect[0];
		float dot1 = GameVec.Dot( AB, point-rect[0] );
		GameVec BC = rect[2]-rect[1];
		float dot2 = GameVec.Dot( BC, point-rect[1] );
		if ( 0f <= dot1 && dot1 <= GameVec.Dot( AB, AB ) && 0f <= dot2 && dot2 <= GameVec.Dot( BC, BC ) )
			return true;
		return false;
	}

	/// <summary>
	/// Uses floor, so negatives also land in [0, 1): -1.25 gives 0.75.
	/// </summary>
	public static float Frac( float val )
	{
		return val-Mathf.FloorToInt( val );
	}

	/// <summary>
	/// With no hit, collided stays false, blockDist stays float.MaxValue and blockPos keeps its
	/// default.
	/// </summary>
	[Serializable] public struct RaycastResult
	{
		public bool collided;
		public GameVec blockPos;
		public float blockDist;
	}

	/// <summary>
	/// Floor(v + 0.5) rounds each interval bound to the nearest cell, so 2.5 gives 3 and -0.5 gives
	/// 0; the result holds inclusive x then z cell ranges.
	/// </summary>
	public static Coord4 RectToArea( GameRectUnaligned rect, int width, int height )
	{
		Vector4 sat = rect.SATProjection_Global();
		Coord4 coord = new Coord4( Mathf.FloorToInt( sat.x+0.5f ), Mathf.FloorToInt( sat.y+0.5f ), Mathf.FloorToInt( sat.z+0.5f ), Mathf.FloorToInt( sat.w+0.5f ) );
		return coord;
	}

	// Reports whether and where the moving circle first collides with the grid
	// Utilizes a spatial search
	public static RaycastResult Raycast_MovingCircle_Grid( GameVec A, GameVec B, float radius, bool[,] collisionGrid, bool doCapsuleRestitution )
	{
		GameVec delta = B-A;
		GameVec unit = delta.normalized;
		// The grid is indexed [z, x], so its first dimension runs along z.
		int width = collisionGrid.GetLength(0);
		int height = collisionGrid.GetLength(1);

		RaycastResult result = new RaycastResult();
		result.collided = false;
		result.blockDist = float.MaxValue;
		GameRectUnaligned castRect = GameRectUnaligned.FromAB( A, B, radius );
		Coord4 coords = RectToArea( castRect, height, width );

		float closestDist = float.MaxValue;
		GameUnitSquare closestSquare = new GameUnitSquare();
		for ( int iz = coords.z; iz <= coords.w; iz++ )
		{
			for ( int ix = coords.x; ix <= coords.y; ix++ )
			{
				// Cells outside the grid count as blocked, so the sweep also stops at the grid's
				// edges.
				if ( (ix < 0) || (iz < 0) || (ix >= height) || (iz >= width) || collisionGrid[iz,ix] )
				{
					GameVec gameCenter = KTTransform.CoordToGame( new Coord2(ix,iz) );
					GameUnitSquare square = new GameUnitSquare( gameCenter );
					if ( CollisionTest( castRect, square ) )
					{
						result.collided = true;
						// Cells are ranked by how far their centers lie along the move, not by
						// straight-line distance; only the nearest is refined below.
						float dist = GameVec.Dot( gameCenter-A, unit );
						if ( dist < closestDist )
						{
							closestDist = dist;
							closestSquare = square;
						}
					}
				}
			}
		}
		if ( result.collided )
		{
			// Binary search along the cast for the first colliding distance
			float lo = 0f;
			// Eight halvings leave an interval 1/256 of the move length, about 0.03 for an 8-unit
			// move; each probe sweeps from A to mid and, with capsule restitution, also tests a
			// circle resting at mid.
			float hi = delta.magnitude;
			float mid = (lo+hi)*0.5f;
			bool collided = false;
			for ( int i = 0; i < 8; i++ )
			{
				GameVec offset = unit*mid;
				GameRectUnaligned stepRect = GameRectUnaligned.FromAB( A, A+offset, radius );
				collided = CollisionTest( stepRect, closestSquare );
				if ( !collided && doCapsuleRestitution )
				{
					GameCircle circle = new GameCircle( A+offset, radius );
					collided = CollisionTest( closestSquare, circle );
				}
				if ( collided )
					hi = mid;
				else
					lo = mid;
				mid = (lo+hi)*0.5f;
			}

			GameVec blockPos = A + unit*mid;
			if ( collided && doCapsuleRestitution )
			{
				// If the last probe hit, the circle backs off by radius/8 up to 16 times, two
				// radii at most, until it clears the chosen cell; blockDist drops by the same
				// amount.
				float distInside = radius / 8f;
				for ( int i = 0; i < 16; i++ )
				{
					// Step back until we're no longer colliding
					GameCircle circle = new GameCircle( blockPos, radius );
					if ( !CollisionTest( closestSquare, circle ) )
						break;
					blockPos -= unit*distInside;
					mid -= distInside;
				}
			}
			result.blockDist = mid;
			result.blockPos = blockPos;
		}
		return result;
	}

	/// <summary>
	/// Past half-size plus radius on either axis is a miss; within half-size on either axis is a
	/// hit; otherwise the center faces a corner and the squared corner distance decides.
	/// </summary>
	public static bool CollisionTest( GameRectAligned rect, GameCircle circle )
	{
		float circleDistanceX = Mathf.Abs(circle.Center.x - rect.Center.x);
		float circleDistanceY = Mathf.Abs(circle.Center.y - rect.Center.y);

		if (circleDistanceX > (rect.HalfSize.x + circle.Radius)) { return false;}
		if (circleDistanceY > (rect.HalfSize.y + circle.Radius)) { return false;}

		if (circleDistanceX <= (rect.HalfSize.x)) { return true; }
		if (circleDistanceY <= (rect.HalfSize.y)) { return true; }

		float cornerDistSqr = (circleDistanceX - rect.HalfSize.x)*(circleDistanceX - rect.HalfSize.x) + (circleDistanceY - rect.HalfSize.y)*(circleDistanceY - rect.HalfSize.y);
		float radiusSqr = circle.Radius*circle.Radius;

		return (cornerDistSqr <= radiusSqr);
	}

	public static bool CollisionTest( GameCircle circle, GameUnitSquare rect )
	{
		return CollisionTest( rect, circle );
	}

	/// <summary>
	/// Half-size is fixed at 0.5. Example: offset (0.8, 0.8) with radius 0.4 passes the early
	/// checks, but the squared corner distance 0.18 exceeds 0.16, so there is no hit.
	/// </summary>
	public static bool CollisionTest( GameUnitSquare rect, GameCircle circle )
	{
		float circleDistanceX = Mathf.Abs(circle.Center.x - rect.Center.x);
		float circleDistanceY = Mathf.Abs(circle.Center.y - rect.Center.y);

		if (circleDistanceX > (0.5f + circle.Radius)) { return false;}
		if (circleDistanceY > (0.5f + circle.Radius)) { return false;}

		if (circleDistanceX <= 0.5f) { return true; }
		if (circleDistanceY <= 0.5f) { return true; }

		float cornerDistSqr = (circleDistanceX - 0.5f)*(circleDistanceX - 0.5f) + (circleDistanceY - 0.5f)*(circleDistanceY - 0.5f);
		float radiusSqr = circle.Radius*circle.Radius;

		return (cornerDistSqr <= radiusSqr);
	}

	public static bool CollisionTest( GameRectUnaligned rect, GameCircle circleWorld )
	{
		// The code treats the projected center as an offset from the rect's center along its Right
		// and Up axes, so the aligned test runs with the rect at the origin.
		GameCircle circle = circleWorld.Projected( rect.Center, rect.Right, rect.Up );
		float circleDistanceX = Mathf.Abs(circle.Center.x);
		float circleDistanceY = Mathf.Abs(circle.Center.y);

		if (circleDistanceX > (rect.HalfSize.x + circle.Radius)) { return false;}
		if (circleDistanceY > (rect.HalfSize.y + circle.Radius)) { return false;}

		if (circleDistanceX <= (rect.HalfSize.x)) { return true; }
		if (circleDistanceY <= (rect.HalfSize.y)) { return true; }

		float cornerDistSqr = (circleDistanceX - rect.HalfSize.x)*(circleDistanceX - rect.HalfSize.x) + (circleDistanceY - rect.HalfSize.y)*(circleDistanceY - rect.HalfSize.y);
		float radiusSqr = circle.Radius*circle.Radius;

		return (cornerDistSqr <= radiusSqr);
	}

	public static bool CollisionTest( GameRectUnaligned lhs, GameRectAligned rhs )
	{
		// Start with world SAT
		Vector4 lhsSATWorld = lhs.SATProjection_Global();
		Vector4 rhsSATWorld = rhs.SATProjection_Global();
		if ( SATCollisionTest( lhsSATWorld, rhsSATWorld ) )
		{
			// After the world intervals overlap, intervals taken relative to lhs's center, Up and
			// Right are compared, and a hit is reported only if those overlap too.
			Vector4 lhsSATLocal = lhs.SATProjection_Local();
			Vector4 rhsSATLocal = rhs.SATProjection( lhs.Center, lhs.Up, lhs.Right );
			return SATCollisionTest( lhsSATLocal, rhsSATLocal );
		}
		return false;
	}
	
	public static bool CollisionTest( GameRectUnaligned lhs, GameUnitSquare rhs )
	{
		// Start with world SAT
		Vector4 lhsSATWorld = lhs.SATProjection_Global();
		Vector4 rhsSATWorld = rhs.SATProjection_Global();
		if ( SATCollisionTest( lhsSATWorld, rhsSATWorld ) )
		{
			Vector4 lhsSATLocal = lhs.SATProjection_Local();
			Vector4 rhsSATLocal = rhs.SATProjection( lhs.Center, lhs.Up, lhs.Right );
			return SATCollisionTest( lhsSATLocal, rhsSATLocal );
		}
		return false;
	}

	/// <summary>
	/// Widens the interval vector to take in point.
	/// </summary>
	public static void ExtendSAT( ref Vector4 sat, GameVec point )
	{
		if ( point.x < sat.x )
			sat.x = point.x;
		if ( point.x > sat.y )
			sat.y = point.x;
		if ( point.y < sat.z )
			sat.z = point.y;
		if ( point.y > sat.w )
			sat.w = point.y;
	}

	/// <summary>
	/// Ends are inclusive, so [0, 2] and [2, 3] on x overlap; a hit needs overlap on both axes.
	/// </summary>
	public static bool SATCollisionTest( Vector4 lhs, Vector4 rhs )
	{
		bool xOverlap = 	(lhs.x >= rhs.x && lhs.x <= rhs.y) ||
							(lhs.y >= rhs.x && lhs.y <= rhs.y) ||
							(rhs.y >= lhs.x && rhs.y <= lhs.y) ||
							(rhs.y >= lhs.x && rhs.y <= lhs.y);
		bool yOverlap = 	(lhs.z >= rhs.z && lhs.z <= rhs.w) ||
							(lhs.w >= rhs.z && lhs.w <= rhs.w) ||
							(rhs.w >= lhs.z && rhs.w <= lhs.w) ||
							(rhs.w >= lhs.z && rhs.w <= lhs.w);
		if ( xOverlap && yOverlap )
			return true;
		return false;
	}
}
