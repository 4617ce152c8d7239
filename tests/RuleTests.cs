/*
 * Unit tests that need no serial link: they check an XbeeFrame's checksum and frameOk, the bounds
 * kept by lidarMeasureOk, and where transformMeasuresToPoints places a point.
 */
using System.Collections.Generic;
using Xunit;

public class RuleTests
{
    [Fact]
    public void CommandChecksumIsFFMinusTheLowByteOfTheSum()
    {
        var frame = new XbeeFrame("TX_FRAME");
        frame.getFramePayload()[0] = (byte)'F';
        frame.getFramePayload()[2] = 5;
        // Index 20 is the last of the 21 command bytes, the checksum over bytes 3 to 19 with 'F'
        // and 5 set in the payload.
        Assert.Equal(0x8B, frame.getFrame()[20]);
    }

    [Fact]
    public void FrameOkTellsAGoodChecksumFromABadOne()
    {
        byte[] bytes = JobTests.RxFrame((90, 1000), (12.5f, 300));
        var frame = new XbeeFrame("RX_FRAME");
        frame.setframe(bytes);
        frame.disassembleFrame();
        Assert.True(frame.frameOk());

        // Flipping the low bit of byte 99, the checksum, must make frameOk fail.
        bytes[99] ^= 1;
        frame.setframe(bytes);
        frame.disassembleFrame();
        Assert.False(frame.frameOk());
    }

    [Fact]
    public void LidarMeasureOkHoldsItsBounds()
    {
        // Angles from just above 0 up to 205 and from 335 to 360 pass, distances 150 to 12000
        // pass, and the third value fails at 361.
        Assert.True(new LidarMeasure(0.001f, 150, 0).lidarMeasureOk());
        Assert.True(new LidarMeasure(205, 12000, 180).lidarMeasureOk());
        Assert.True(new LidarMeasure(335, 1000, 0).lidarMeasureOk());
        Assert.True(new LidarMeasure(360, 1000, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(0, 1000, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(205.5f, 1000, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(334.5f, 1000, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(360.5f, 1000, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(90, 149, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(90, 12001, 0).lidarMeasureOk());
        Assert.False(new LidarMeasure(90, 1000, 361).lidarMeasureOk());
    }

    [Fact]
    public void PointIsTurnedByServoAndCarAndPlacedAtTheCar()
    {
        List<LidarPoint> points = LidarMeasure.transformMeasuresToPoints(
            new[] { new LidarMeasure(60, 1000, 90), new LidarMeasure(250, 1000, 90) }, 10, 0, 20, 90);
        var point = Assert.Single(points).XYZposition;
        Assert.Equal(510, point.x, 2);
        Assert.Equal(1000 * System.MathF.Sin(System.MathF.PI / 3) + 200, point.y, 2);
        Assert.Equal(20, point.z, 2);
    }
}
