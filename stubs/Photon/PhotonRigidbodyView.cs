// Stand-in for PUN's PhotonRigidbodyView: a component a PhotonView observes; nothing is sent over a network here.
using UnityEngine;

public class PhotonRigidbodyView : MonoBehaviour
{
}
