using Photon.Realtime;

namespace Networking
{
    /// <summary>
    /// The module a session controller runs while the local player is the master client (the
    /// presenter): hands the master role on, admits players and publishes the video time.
    /// </summary>
    public interface ISessionControllerHostModule<T> : ISessionControllerModule<T> where T : SessionControllerBase, new()
    {
        void PassMasterClientStatus(Player player);

        bool CanPlayerJoin(Player newPlayer);

        float GetVidTime();

        void WriteVideoTimeIntoRoom();

        void AddReconnectPresenter();
    }
}
