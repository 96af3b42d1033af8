/*
 * Clears the Y euler angle once on Start, keeping the X and Z rotation.
 */
using UnityEngine;

namespace rpg
{

//-----------------------------------------------------------------------------
public class FaceToCamera : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
	void Start()
	{
		var r = transform.rotation;
		var e = r.eulerAngles;
		e.y = 0;
		r.eulerAngles = e;
		transform.rotation = r;
	}
}
//-----------------------------------------------------------------------------
} //namespace rpg
