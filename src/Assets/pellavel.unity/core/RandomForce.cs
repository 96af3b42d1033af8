/*
 * Gives a Rigidbody one random push in Awake. _Direction is scaled by a random amplitude, tilted
 * by a random angle bounded by _ConeSize and turned by a random yaw.
 */
using UnityEngine;

namespace pellavel.unity
{
	public class RandomForce : MonoBehaviour
	{
	    [SerializeField] private Rigidbody _Rigidbody = null;
	    [SerializeField] private Vector2 _Amplitude = Vector2.one;
		[SerializeField] private ForceMode _ForceMode;
		/// <summary>
		/// Defaults to the zero vector, so the force stays zero until a direction is set in the
		/// inspector.
		/// </summary>
		[SerializeField] private Vector3 _Direction;
		[SerializeField] private float _ConeSize = 0;

		
		void Awake()
		{
			var r = _Rigidbody;
			if (!r)
				r = GetComponent<Rigidbody>();
			if (!r)
				return;
			var f = pellavel.math.Random.Default.NextSym(_ConeSize);
			var f2 = pellavel.math.Random.Default.NextSym(360);
			var d = Quaternion.Euler(f, f2, 0) * (_Direction * pellavel.math.Random.Default.Next(_Amplitude.x, _Amplitude.y));
			r.AddForce(d, _ForceMode);
		}
	}
}
