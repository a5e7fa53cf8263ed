// Stand-in for the Photon networking library: the host says whether this client is the master.
namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsMasterClient;
    }
}
