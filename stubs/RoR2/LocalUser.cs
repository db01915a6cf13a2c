// Stand-in for the game's LocalUser: a player on this machine with a profile, a network user, a camera and a body.
namespace RoR2
{
    public class LocalUser
    {
        public UserProfile userProfile { get; set; }
        public NetworkUser currentNetworkUser { get; set; }
        public CameraRigController cameraRigController { get; set; }
        /// <summary>The body this user controls; set by whoever spawns it.</summary>
        public CharacterBody cachedBody { get; set; }
    }
}
