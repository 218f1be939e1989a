/*
 * Checks that GameTime properties whose Type flag is set in ControlTimeType come from
 * GetTimeHandle, while the rest pass Unity's values through.
 */
using UnityEngine;
using Xunit;
using GameTime = MobileGameDemo.Time;

public class TimeTests
{
    [Fact]
    public void FlaggedPropertiesReadTheHandleAndTheRestReadUnity()
    {
        GameTime.ControlTimeType = (uint)(GameTime.Type.deltaTime | GameTime.Type.frameCount);
        GameTime.GetTimeHandle = delegate(GameTime.Type type) { return type == GameTime.Type.deltaTime ? 0.5f : 7.9f; };
        try
        {
            Engine.Step(0.1f);
            Assert.Equal(0.5f, GameTime.deltaTime);
            // The handle's 7.9 reads as 7, so frameCount truncates.
            Assert.Equal(7, GameTime.frameCount);
            Assert.Equal(0.1f, GameTime.unscaledDeltaTime);
            Assert.Equal(UnityEngine.Time.time, GameTime.time);
            Assert.Equal(UnityEngine.Time.timeScale, GameTime.timeScale);
        }
        finally
        {
            // Clearing the static flags keeps later tests on Unity's values.
            GameTime.ControlTimeType = 0;
        }
    }
}
