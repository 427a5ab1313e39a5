namespace Networking
{
    /// <summary>
    /// The module a session controller runs while another player is the master client: follows
    /// the presenter's pano and video time.
    /// </summary>
    public interface ISessionControllerClientModule<T> : ISessionControllerModule<T> where T : SessionControllerBase, new()
    {
        void LoadPano(string panoId);

        float GetVidTime();
    }
}
