/*
 * Frames one or more target points with a tilted perspective camera that follows and zooms
 * smoothly. Awake loads the distance limits, works out the view direction and viewport margins,
 * registers effect clips and subscribes to game events; the caller then feeds target positions
 * each frame through ManualUpdate. ManualUpdate derives a zoom distance and a look point, eases
 * the camera toward them, and keeps the previous pose when neither the goal pose nor the eased
 * pose keeps every target inside the viewport margins. Reset snaps to one point, and the frustum
 * planes are cached between updates for IsVisible.
 */
using System;
using System.Collections.Generic;
using rpg.game;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace rpg
{
    public class HeroCamera : MonoBehaviour
    {
        [SerializeField]
        private Camera _Camera;
        /// <summary>
        /// Viewport margin kept clear around targets; CalcualteBounds turns 0.10 into an x range of
        /// (0.10, 0.90) and a y range of (0.05, 0.875).
        /// </summary>
        [SerializeField]
        private float _HeroBounds = 0.10f;

        /// <summary>
        /// Multiplies each target's offset from the camera axis before the distance is derived, so
        /// 1.5 asks for 1.5 times the distance.
        /// </summary>
        [SerializeField]
        private float _ZoomParam = 1f;
        [SerializeField]
        private float _ZoomDamping = 1f;
        /// <summary>
        /// Tilt in degrees that Awake uses to rotate the up vector into m_viewDirection.
        /// </summary>
        [SerializeField]
        private float _Angle = 20;
        /// <summary>
        /// Forward z offset applied to every target while in Dialog mode.
        /// </summary>
        [SerializeField]
        private float _DialogShift = 1f;

        [SerializeField]
        private HeroCameraDistanceParams _DistanceParams;

        [SerializeField]
        private float _CameraDamping = 1f;
        [SerializeField]
        private float _TargetDamping = 1f;

        /// <summary>
        /// Added to the z of the smoothed look point to give lightsPoint.
        /// </summary>
        [SerializeField]
        private float _LightsPointZShift;

        [SerializeField]
        private Animation _Animator;

        [SerializeField]
        private AnimationClip _BombAnim;
        [SerializeField]
        private AnimationClip _FinalDungeonUpAnim;
        [SerializeField]
        private PostProcessLayer _PostprocesLayer;
        [SerializeField]
        private PostProcessVolume _PostprocesVolume;

        private float m_minDistance;
        private float m_maxDistance;

        private Vector2 m_xBound;
        private Vector2 m_yBound;

        private Transform m_transform;
        /// <summary>
        /// Unit vector from the look point back to the camera: up rotated _Angle degrees about
        /// Vector3.left, so 20 gives roughly (0, 0.94, -0.34), placing the camera above and behind
        /// on z.
        /// </summary>
        private Vector3 m_viewDirection;
        /// <summary>
        /// Eased zoom distance; it starts at m_minDistance and moves toward the clamped required
        /// distance in ManualUpdate.
        /// </summary>
        private float m_currentDistance;

        /// <summary>
        /// Offset added to every target before framing; SetMode sets it.
        /// </summary>
        private Vector3 m_targetOffset = Vector3.zero;
        /// <summary>
        /// Smoothed look-at point that trails the averaged target position.
        /// </summary>
        private Vector3 m_targetPos = Vector3.zero;

        public Vector3 position { get { return m_transform.position; } }
        public Camera camera { get { return _Camera; } }
        public Vector3 lightsPoint
        {
            get
            {
                var pos = m_targetPos;
                pos.z += _LightsPointZShift;
                return pos;
            }
        }

        /// <summary>
        /// Each value's name is both the animation clip name registered in Awake and the vibration
        /// key, and OnDecorationEvent parses it from event text.
        /// </summary>
        public enum Effect
        {
            bomb = 1,
            finalDungeonUp = 100,
        }

        public enum Mode
        {
            Default = 0,
            Dialog,
            Cutscene
        }

        /// <summary>
        /// UpdateParams must run before m_currentDistance is read from m_minDistance, and the clips
        /// must be added before PlayEffect can cross-fade them by name.
        /// </summary>
        void Awake()
        {
            UpdateParams(_DistanceParams);

            m_transform = transform;
            m_viewDirection = Quaternion.AngleAxis(_Angle, Vector3.left)*Vector3.up;
            m_currentDistance = m_minDistance;

            // Transparent objects are sorted by z alone, independent of camera angle.
            _Camera.transparencySortMode = TransparencySortMode.CustomAxis;
            _Camera.transparencySortAxis = new Vector3(0, 0, 1f);

            _Animator.AddClip(_BombAnim, Effect.bomb.ToString());
            _Animator.AddClip(_FinalDungeonUpAnim, Effect.finalDungeonUp.ToString());

            CalcualteBounds();

            // The callbacks receive this component as their first argument.
            GameEvents.SubscribeForEvent(QHEventType.M2A_Exploded, this, (me, e) => { me.OnExploded(e); });
            GameEvents.SubscribeForEvent(QHEventType.M2A_DecorationEvent, this, (me, e) => { me.OnDecorationEvent(e); });

            UpdateEffects();

            SetMode(Mode.Default);
        }

        /// <summary>
        /// Reads the graphics settings into the volume profile; only effects present in the profile
        /// are toggled, and the whole volume is off when both flags are off.
        /// </summary>
        public void UpdateEffects()
        {
            var graphics = App.settings.graphics;

            var profile = _PostprocesVolume.profile;
            if (profile.HasSettings<ColorGrading>())
            {
                profile.GetSetting<ColorGrading>().enabled.value = graphics.colorGrading;
            }
            if (profile.HasSettings<Bloom>())
            {
                profile.GetSetting<Bloom>().enabled.value = graphics.bloom;
            }

            _PostprocesVolume.enabled = (graphics.colorGrading || graphics.bloom);
        }

        /// <summary>
        /// Cleared at the start of each ManualUpdate and rebuilt on first request, so planes match
        /// the camera pose at that request.
        /// </summary>
        private Plane[] m_frustrumPlanes;

        public Plane[] GetFrustrumPlanes()
        {
            // Use cache if possible
            if (m_frustrumPlanes != null)
                return m_frustrumPlanes;

            m_frustrumPlanes = GeometryUtility.CalculateFrustumPlanes(_Camera);
            return m_frustrumPlanes;
        }

        /// <summary>
        /// Tests the box against the cached frustum planes.
        /// </summary>
        public bool IsVisible(ref Bounds bounds)
        {
            return GeometryUtility.TestPlanesAABB(GetFrustrumPlanes(), bounds);
        }

        /// <summary>
        /// Snaps to one point: with dt 10000 every lerp factor in ManualUpdate reaches 1 (Unity
        /// lerps clamp to 1) for any damping of at least 0.0001, so the camera lands on its goal
        /// pose.
        /// </summary>
        public void Reset(Vector3 targetPos)
        {
            m_targetPos = targetPos;
            m_currentDistance = m_minDistance;

            List<Vector3> targetsPos = new List<Vector3>();
            targetsPos.Add(targetPos);
            ManualUpdate(targetsPos, 10000f);
        }

        /// <summary>
        /// Null restores the inspector parameters; m_currentDistance is kept, so the zoom eases
        /// into the new range on later updates.
        /// </summary>
        public void OverrideDistance(HeroCameraDistanceParams param)
        {
            if (param == null)
                UpdateParams(_DistanceParams);
            else
                UpdateParams(param);
        }

        /// <summary>
        /// Cross-fades over 0.1 seconds to the clip named after the effect and plays the vibration
        /// with the same name.
        /// </summary>
        public void PlayEffect(Effect effect)
        {
            string effectStr = effect.ToString();
            _Animator.CrossFade(effectStr, 0.1f);
            Vibration.PlayVibrationForAllPlayers(effectStr);
        }

        /// <summary>
        /// Cutscene leaves the previous offset in place and only turns the camera off.
        /// </summary>
        public void SetMode(Mode mode)
        {
            switch(mode)
            {
                case Mode.Default:
                {
                    m_targetOffset = Vector3.zero;
                }
                    break;
                case Mode.Dialog:
                {
                    m_targetOffset = new Vector3(0, 0, _DialogShift);
                }
                    break;
            }

            camera.enabled = (mode != Mode.Cutscene);
        }

        /// <summary>
        /// Returns pos unchanged when it falls strictly inside the margins; otherwise it clamps the
        /// viewport point and maps it back at the same depth.
        /// </summary>
        public Vector3 ClampHeroPosition(Vector3 pos)
        {
            var heroPos = _Camera.WorldToViewportPoint(pos);
            if (heroPos.x > m_xBound.x && heroPos.x < m_xBound.y && heroPos.y > m_yBound.x && heroPos.y < m_yBound.y)
            {
                return pos;
            }

            heroPos.x = Mathf.Clamp(heroPos.x, m_xBound.x, m_xBound.y);
            heroPos.y = Mathf.Clamp(heroPos.y, m_yBound.x, m_yBound.y);
            Vector3 clampedPos = _Camera.ViewportToWorldPoint(heroPos);
            // Only x and z are taken from the clamped point, so the original height is kept.
            pos.x = clampedPos.x;
            pos.z = clampedPos.z;
            return pos;
        }

        /// <summary>
        /// Distance at which a half height fits the vertical field of view: for a 60 degree field
        /// of view and a half height of 2, 2 / tan(30) gives about 3.46.
        /// </summary>
        private float CalculateDistance(float halfFrustumHeight)
        {
            return halfFrustumHeight/Mathf.Tan(_Camera.fieldOfView*0.5f*Mathf.Deg2Rad);
        }

        /// <summary>
        /// Needs at least one target; the list is read but not changed.
        /// </summary>
        public void ManualUpdate(List<Vector3> targetsPos, float dt)
        {
            // The camera moves below, so cached planes would be stale.
            m_frustrumPlanes = null;

            // An empty list leaves the camera and the plane cache untouched apart from the cleared
            // cache.
            if (targetsPos.Count == 0)
                return;

            float distance = 0;
            Vector3 avgViewportTargetsPos = Vector3.zero;
            float avgYTargetsPos = 0;
            foreach (Vector3 targetPos in targetsPos)
            {
                Vector3 adjustedTargetPos = targetPos + m_targetOffset;
                Vector3 localDir = m_transform.InverseTransformPoint(adjustedTargetPos);
                // Vertical offset in camera space sets one required distance.
                float curDistance = CalculateDistance(Mathf.Abs(localDir.y) * _ZoomParam);
                if (curDistance > distance)
                    distance = curDistance;
                // Horizontal offset is divided by the aspect ratio to express it as a vertical
                // half height: at aspect 2, an x offset of 4 counts as 2.
                curDistance = CalculateDistance(Mathf.Abs(localDir.x) / _Camera.aspect * _ZoomParam);
                if (curDistance > distance)
                    distance = curDistance;

                avgViewportTargetsPos += _Camera.WorldToViewportPoint(adjustedTargetPos);
                avgYTargetsPos += adjustedTargetPos.y;
            }
            // The averaged viewport point is mapped back at its average depth, then its height is
            // replaced by the average world y of the targets.
            avgViewportTargetsPos /= targetsPos.Count;
            avgViewportTargetsPos = _Camera.ViewportToWorldPoint(avgViewportTargetsPos);
            avgViewportTargetsPos.y = avgYTargetsPos / targetsPos.Count;

            // Clamped to the current limits, then eased by _ZoomDamping * dt; Lerp clamps that
            // factor to [0, 1].
            distance = Mathf.Clamp(distance, m_minDistance, m_maxDistance);
            m_currentDistance = Mathf.Lerp(m_currentDistance, distance, _ZoomDamping * dt);

            // Goal pose sits m_currentDistance along the view direction from the look point.
            Vector3 cameraDestination = avgViewportTargetsPos + m_viewDirection * m_currentDistance;
            Vector3 cameraFinalPos = Vector3.Lerp(m_transform.position, cameraDestination, _CameraDamping * dt);

            // saved values
            Vector3 savedCameraPos = m_transform.position;
            // Kept so the pose can be restored if neither candidate pose frames all targets.
            Vector3 savedTargetPos = m_targetPos;

            // check if fast camera position is ok
            m_transform.position = cameraDestination;
            // The goal pose is tried first, aimed straight at the averaged point.
            m_transform.LookAt(avgViewportTargetsPos);

            bool isInSafeZone = true;
            foreach (Vector3 targetPos in targetsPos)
            {
                Vector3 pos = targetPos + m_targetOffset;
                var heroPos = _Camera.WorldToViewportPoint(pos);
                if (heroPos.x > m_xBound.x && heroPos.x < m_xBound.y && heroPos.y > m_yBound.x && heroPos.y < m_yBound.y)
                {
                    continue;
                }
                else
                {
                    isInSafeZone = false;
                    break;
                }
            }

            // set smooth camera position
            m_transform.position = cameraFinalPos;
            // The eased pose is applied in every case; it is only rolled back below.
            m_targetPos = Vector3.Lerp(m_targetPos, avgViewportTargetsPos, _TargetDamping * dt);
            m_transform.LookAt(m_targetPos);

            // When the goal pose frames every target, the eased pose is kept without a further
            // check.
            if (isInSafeZone)
                return;

            // check smooth camera position
            bool isInSafeZone2 = true;
            // Same margin test, now from the eased pose.
            foreach (Vector3 targetPos in targetsPos)
            {
                Vector3 pos = targetPos + m_targetOffset;
                var heroPos = _Camera.WorldToViewportPoint(pos);
                if (heroPos.x > m_xBound.x && heroPos.x < m_xBound.y && heroPos.y > m_yBound.x && heroPos.y < m_yBound.y)
                {
                    continue;
                }
                else
                {
                    isInSafeZone2 = false;
                    break;
                }
            }

            if (isInSafeZone2)
                return;
            else
            {
                // Neither pose keeps all targets inside the margins, so the camera keeps its
                // previous position and look point.
                m_transform.position = savedCameraPos;
                m_targetPos = savedTargetPos;
                m_transform.LookAt(m_targetPos);
            }
        }

        /// <summary>
        /// The mobile minimum applies when Platform.ios is set and Platform.iPad is not; every
        /// other case uses minDistance.
        /// </summary>
        private void UpdateParams(HeroCameraDistanceParams param)
        {
            if (Platform.ios)
            {
                if (Platform.iPad)
                    m_minDistance = param.minDistance;
                else
                    m_minDistance = param.minDistanceMobile;
            }
            else
            {
                m_minDistance = param.minDistance;
            }

            m_maxDistance = param.maxDistance;
        }

        private void OnExploded(IEvent e)
        {
            PlayEffect(Effect.bomb);
        }

        private void OnDecorationEvent(IEvent e)
        {
            var eventType = e.asString;
            if (String.IsNullOrEmpty(eventType))
                return;
            if (!eventType.StartsWith("camera_"))
                return;
            // Drops the seven characters of the "camera_" prefix; a remainder that names no Effect
            // makes Enum.Parse throw.
            eventType = eventType.Substring(7);
            var effect = (Effect)Enum.Parse(typeof(Effect), eventType);
            PlayEffect(effect);
        }

        /// <summary>
        /// The top margin is 1.25 times the base value and the bottom margin half of it, so targets
        /// may sit nearer the bottom edge than the top.
        /// </summary>
        private void CalcualteBounds()
        {
            m_xBound = new Vector2(_HeroBounds, 1 - _HeroBounds);
            m_yBound = new Vector2(_HeroBounds * 0.5f, 1 - _HeroBounds * 1.25f);
        }
    }
}
