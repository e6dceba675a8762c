using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
    class Listener : MonoBehaviour
    {
        public int started;

        void StartPlaying()
        {
            started++;
        }
    }

    [Fact]
    public void FirstRunAsksTheSocialChoiceThenLoadsTheSaveAndStartsPlaying()
    {
        string screen = Start();
        Assert.Contains("[Play Offline]", screen);
        Listener listener = new GameObject("Listener").AddComponent<Listener>();
        Assert.Equal(0, listener.started);

        screen = Do("press Play Offline");

        Assert.Equal(1, listener.started);
        Assert.Equal(0, Settings.SocialApiChoice);
        Assert.NotNull(Save);
        Assert.False(Game.IsPaused);
        Assert.Contains("[Play]", screen);
    }
}
