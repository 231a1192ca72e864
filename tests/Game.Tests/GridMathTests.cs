/*
 * Checks the conversions between grid cells, flat indexes and game positions, and the fixed-point
 * encoding that writes positions and velocities to a binary stream.
 */
using System.IO;
using Xunit;

public class GridMathTests
{
	[Fact]
	public void CellsAndPositionsConvertBothWays()
	{
		Assert.Equal(new Coord2(2, 4), new Coord2(new GameVec(2.5f, 3.5f)));
		Coord2 cell = new Coord2(3, 2);
		Assert.Equal(cell, Coord2.FromIndex(cell.ToIndex(10), 10));
		Assert.Equal(new Coord2(2, 0), cell.RotateCW(4, 6));
		Assert.Equal(new GameVec(3, 2), KTTransform.CoordToGame(cell));
		Assert.Equal(new GameVec(0, 1), new GameVec(1, 0).RotatedCCW);
	}

	[Fact]
	public void FixedPointPositionsKeepAThousandthAndClampToTheBoard()
	{
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		new GameVec(12.3456f, 70f).WriteFixed_Pos(writer);
		new GameVec(-40f, 5.5f).WriteFixed_Vel(writer);
		stream.Position = 0;
		var reader = new BinaryReader(stream);
		GameVec pos = GameVec.zero, vel = GameVec.zero;
		pos.ReadFixed_Pos(reader);
		vel.ReadFixed_Vel(reader);

		// Each coordinate takes two bytes, so two vectors make 8. A read never exceeds the written
		// value and is below it by at most 64/65535. Out-of-range values clamp: a position's 70
		// reads as 64, a velocity's -40 as -32.
		Assert.Equal(8, stream.Length);
		Assert.InRange(pos.x, 12.3456f - 64f / 65535f, 12.3456f);
		Assert.Equal(64f, pos.y);
		Assert.Equal(-32f, vel.x);
		Assert.InRange(vel.y, 5.5f - 64f / 65535f, 5.5f);
	}
}
