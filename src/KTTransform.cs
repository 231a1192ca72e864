/*
 * Converts between four spaces: integer grid cells (Coord2), continuous game units (GameVec),
 * world positions on the y=0 XZ plane, and screen or viewport points through the GameCamera
 * singleton's camera. Map size and flip mode are static state shared by every conversion, so
 * SetMapDimensions and SetFlipMode must be called before results match the map; until then a 16x16
 * map with no flip is assumed. In XZMirror mode positions are reflected through the map center,
 * while directions and local offsets are negated.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public static class KTTransform
{
	public enum EMirrorFlipMode
	{
		None,
		XZMirror,
	}

	static EMirrorFlipMode _flipMode = EMirrorFlipMode.None;
	public static EMirrorFlipMode FlipMode { get { return _flipMode; } }
	static int sWidth = 16;
	static int sHeight = 16;

	public static void SetMapDimensions( int width, int height )
	{
		sWidth = width;
		sHeight = height;
	}
	public static void SetFlipMode( EMirrorFlipMode mode )
	{
		_flipMode = mode;
	}

	#region Conversion

	public static GameVec CoordToGame( Coord2 coord )
	{
		var gameVec = new GameVec( coord.x, coord.y );
		return gameVec;
	}
	public static Vector3 CoordToWorld( Coord2 coord )
	{
		return GameToWorld( CoordToGame( coord ) );
	}
	public static Vector2 CoordToScreen( Coord2 coord )
	{
		var world = CoordToWorld( coord );
		var screen = WorldToScreen( world );
		return screen;
	}

	/// <summary>
	/// Corners sit half a unit below the cell center, so cell (3,4) gives corner (2.5,3.5).
	/// </summary>
	public static GameVec CornerToGame( int x, int y ) { return new GameVec( x - 0.5f, y - 0.5f ); }
	public static GameVec CornerToGame( Coord2 coord )
	{
		return CornerToGame( coord.x, coord.y );
	}
	/// <summary>
	/// The half-unit offset is applied in game space before flipping; on a mirrored 16x16 map, cell
	/// (3,4) lands at world (12.5, 0, 11.5).
	/// </summary>
	public static Vector3 CornerToWorld( Coord2 coord )
	{
		GameVec game = CoordToGame( coord );
		game -= new GameVec( 0.5f, 0.5f );
		return GameToWorld( game );
	}

	/// <summary>
	/// Inverse of GameToWorld: world y is ignored, and applying the mirror formula twice returns
	/// the original value.
	/// </summary>
	public static GameVec WorldToGame( Vector3 world )
	{
		GameVec game = new GameVec();
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					game = new GameVec( world.x, world.z );
				}
				break;
			case EMirrorFlipMode.XZMirror: {
					game = new GameVec( sWidth-1-world.x, sHeight-1-world.z );
				}
				break;
			default:
				throw new NotImplementedException();
		}
		return game;
	}
	public static Coord2 WorldToCoord( Vector3 world )
	{
		GameVec game = WorldToGame( world );
		Coord2 coord = GameToCoord( game );
		return coord;
	}
	public static Vector2 WorldToScreen( Vector3 world )
	{
		// The implicit conversion to Vector2 drops the depth component the camera returns.
		var cam = KTSingleton<GameCamera>.inst.Camera;
		return cam.WorldToScreenPoint( world );
	}
	public static Vector2 WorldToView( Vector3 world )
	{
		var cam = KTSingleton<GameCamera>.inst.Camera;
		return cam.WorldToViewportPoint( world );
	}
	
	public static GameVec ScreenToGame( Vector2 screen )
	{
		Vector3 world = ScreenToWorld( screen );
		return WorldToGame( world );
	}
	public static Coord2 ScreenToCoord( Vector2 screen )
	{
		Vector3 world = ScreenToWorld( screen );
		Coord2 coord = WorldToCoord( world );
		return coord;
	}

#endregion

#region XZ Map Transform

	/// <summary>
	/// For a 16x16 map this is (7.5,7.5), a point the mirror maps onto itself.
	/// </summary>
	public static GameVec   GameCenter    { get { return new GameVec( (sWidth - 1) / 2.0f, (sHeight - 1) / 2.0f ); } }
	public static Vector3   WorldCenter   { get { return GameToWorld( GameCenter ); } }
	/// <summary>
	/// Mathf.RoundToInt rounds halves to even, so a 7.5 center becomes cell 8.
	/// </summary>
	public static Coord2    CoordCenter   { get { return GameToCoord( GameCenter ); } }
	public static Quaternion GroundOverlayRot;

	#region Table

	public static Quaternion[] GenQuatXZTable()
	{
		var table = new Quaternion[ 360 ];
		for( int i = 0; i < 360; i++ ) {
			table[ i ] = Quaternion.Euler( 0, (float)i, 0 );
		}
		return table;
	}
	/// <summary>
	/// Built once at class initialization, with one yaw rotation about Y per whole degree.
	/// </summary>
	static Quaternion[] quatXZTable = GenQuatXZTable();

	public static Quaternion GameLook_To_QuatXZ_Table( Vector3 dir )
	{
		float theta = MathUtils.Vector3ToAngleDeg( dir );
		return AngleToQuatXZ_Table( theta );
	}

	public static Quaternion AngleToQuatXZ_Table( float theta )
	{
		// The cast truncates toward zero, and the index becomes 450 minus the angle, modulo 360.
		// So 0 gives 90, 90 gives 0, 45.9 gives 45 and -30 gives 120. Angles of 451 or more come
		// out negative and are clamped to 0.
		int index = (int)theta;
		index = (450 - index) % 360;
		index = Mathf.Clamp( index, 0, 360 );
		if( index == 360 )
			index = 0;
		return quatXZTable[ index ];
	}
	#endregion

	public static Vector3 GameToWorld( GameVec game )
	{
		Vector3 world;
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					world = new Vector3( game.x, 0f, game.y );
				}
				break;
			case EMirrorFlipMode.XZMirror: {
					world = new Vector3( sWidth-1-game.x, 0f, sHeight-1-game.y );
				}
				break;
			default:
				throw new NotImplementedException();
		}
		return world;
	}
	/// <summary>
	/// For offsets and directions rather than positions; mirroring only negates them, because no
	/// map-size shift applies.
	/// </summary>
	public static Vector3 GameLocalToWorld( GameVec game )
	{
		Vector3 world;
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					world = new Vector3( game.x, 0f, game.y );
				}
				break;
			case EMirrorFlipMode.XZMirror: {
					world = new Vector3 (-game.x, 0f, -game.y);
				}
				break;
			default:
				throw new NotImplementedException();
		}
		return world;
	}
	public static Coord2 GameToCoord( GameVec game )
	{
		// Halves round to even: 2.5 goes to 2 and 3.5 to 4.
		return new Coord2( Mathf.RoundToInt( game.x ), Mathf.RoundToInt( game.y ) );
	}
	public static GameVec GameRoundToCoord( GameVec game )
	{
		return new GameVec( Mathf.Round( game.x ), Mathf.Round( game.y ) );
	}

	public static Quaternion GameToLook( GameVec game )
	{
		Vector3 dir;
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					dir = new Vector3( game.x, 0f, game.y );
				}
				break;
			case EMirrorFlipMode.XZMirror: {
					dir = new Vector3( -game.x, 0f, -game.y );
				}
				break;
			default:
				throw new NotImplementedException();
		}
		return GameLook_To_QuatXZ_Table( dir );
	}

	// When you want to clientside rotate a transform based on networked data, use the functions below.
	public static GameVec GameLocalToGame( GameVec gameLocal )
	{
		// Negation undoes itself, so this and GameToGameLocal perform the same operation in both
		// modes.
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					return gameLocal;
				}
			case EMirrorFlipMode.XZMirror: {
					return new GameVec( -gameLocal.x, -gameLocal.y );
				}
			default:
				throw new NotImplementedException();
		}
	}
	public static GameVec GameToGameLocal( GameVec game )
	{
		switch( FlipMode ) {
			case EMirrorFlipMode.None: {
					return game;
				}
			case EMirrorFlipMode.XZMirror: {
					return new GameVec( -game.x, -game.y );
				}
			default:
				throw new NotImplementedException();
		}
	}
	public static float GameToAngleDegLocal( GameVec game )
	{
		return MathUtils.GameVecToAngleDeg( GameToGameLocal( game ) );
	}
	public static float GameToAngleDegLocal_360( GameVec game )
	{
		float angle = MathUtils.GameVecToAngleDeg( GameToGameLocal( game ) );
		// Shifts negative angles into [0,360), so -90 becomes 270.
		if (angle < 0f)
			angle += 360f;		
		return angle;
	}

	#endregion

	public static Vector3 ScreenToWorld( Vector2 screen )
	{
		Camera cam = KTSingleton<GameCamera>.inst.Camera;
		Ray ray = cam.ScreenPointToRay( screen );
		// Screen points reach world space by casting the camera ray against InteractionPlane.
		return InteractionPlane.Raycast( ray );
	}
	
	public static Vector2 ScreenToView( Vector2 screen )
	{
		// Converts pixels to 0..1 fractions: x=960 on a 1920-wide screen gives 0.5.
		return new Vector2( screen.x/Screen.width, screen.y/Screen.height );
	}
	
	public static Vector3 RayToWorld(Vector2 view)
	{
		// Takes viewport coordinates and returns Vector3.zero when no GameCamera can be found.
		if (KTSingleton<GameCamera>.inst == null)
		{
			return Vector3.zero;
		}
		
		Camera cam = KTSingleton<GameCamera>.inst.Camera;
		Ray ray = cam.ViewportPointToRay( view );
		return InteractionPlane.Raycast( ray );
	}
}
