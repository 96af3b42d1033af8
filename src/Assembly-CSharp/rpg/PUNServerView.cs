/*
 * Keeps an object's position and rotation in sync over Photon. The writing side sends both values
 * each serialization pass, and receivers read them back in the same order.
 */
using UnityEngine;
namespace rpg
{
    public class PUNServerView : MonoBehaviour, IPunObservable
    {
        void Awake()
        {
            // Keeps the synced object alive across scene loads.
            DontDestroyOnLoad(this);
        }
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting) {
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
            }
            else {
                transform.position = (Vector3)stream.ReceiveNext();
                transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }

    }
}
