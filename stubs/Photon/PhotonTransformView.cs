// Stand-in for PUN's PhotonTransformView (as the game changed it, with localShift) and its position and rotation models: settings held as values.
using System;
using UnityEngine;

public class PhotonTransformView : MonoBehaviour
{
	public PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
	public PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();
	public Vector3 localShift;
}

[Serializable]
public class PhotonTransformViewPositionModel
{
	public enum InterpolateOptions
	{
		Disabled,
		EstimatedSpeed,
		Lerp
	}

	public bool SynchronizeEnabled;
	public InterpolateOptions InterpolateOption;
	public float InterpolateLerpSpeed;
	public float InterpolateMoveTowardsSpeed;
}

[Serializable]
public class PhotonTransformViewRotationModel
{
	public enum InterpolateOptions
	{
		Disabled,
		RotateTowards
	}

	public bool SynchronizeEnabled;
	public InterpolateOptions InterpolateOption;
	public float InterpolateRotateTowardsSpeed;
}
