/*
 * A held item for placing a location object. From the hero's position and facing, it computes a
 * placement point a set distance ahead, plus a facing rotation when rotation is allowed. It moves
 * its place checker there, so CanPlaceHere reflects overlaps at that spot.
 */
using UnityEngine;

namespace rpg.gameobject
{
    public class InHandItem_LocObj : InHandItem
    {
        [SerializeField]
        LocObjPlaceChecker _PlaceChecker = null;
        [SerializeField]
        float _DistanceFromHero = 0f;
        [SerializeField]
        bool _AllowRotation = false;

        [SerializeField]
        string _PlaceEffect = null;

        public Vector3 placePos { get; private set; }
        public Quaternion placeRot { get; private set; }

        public string placeEffect { get { return _PlaceEffect; } }

        void Awake()
        {
            _PlaceChecker.transform.SetParent(null); //чтобы чекер не перемещался со своим родителем
        }

        void OnDestroy()
        {
            // Once detached, the checker is no longer a child, so it is destroyed here explicitly
            // along with this item.
            pellavel.unity.ObjectHelper.Destroy(_PlaceChecker);
        }

        public bool CanPlaceHere()
        {
            return _PlaceChecker.CanPlaceHere();
        }

        public void SetHeroTransform(Vector3 pos, Vector3 dir)
        {
            // The direction is flattened to the horizontal plane. Example: a hero at the origin
            // facing (0, 1, 1) with distance 2 gets dir (0, 0, 1) and placePos (0, 0, 2). Looking
            // straight up or down flattens dir to zero, so placePos equals pos.
            dir.y = 0f;
            dir.Normalize();

            placePos = pos + dir.normalized * _DistanceFromHero;

            if (!_AllowRotation) //если объект НЕ вращается
            {
                _PlaceChecker.SetPosition(placePos); //задаём позицию объекта
                return;
            }
            else
            {
                // placeRot changes only when rotation is allowed; otherwise it keeps its previous
                // value.
                placeRot = Quaternion.LookRotation(dir);

                _PlaceChecker.SetTranform(placePos, placeRot);  //двигаем и поворачиваем объект в направлении героя
            }
        }
    }
}
