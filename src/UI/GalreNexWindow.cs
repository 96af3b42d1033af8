/*
 * A Window subclass that holds five serialized button references for the editor to assign; its
 * Awake adds nothing beyond the base window's Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using pellavel.unity;
using pellavel;

namespace rpg.ui
{
    public class GalreNexWindow : Window
    {
        [SerializeField] Button _ButtonReport;
        [SerializeField] Button _ButtonjalroDex;
        [SerializeField] Button _ButtonMailUs;
        [SerializeField] Button _ButtonPrivacy;
        [SerializeField] Button _ButtonTerms;

        protected override void Awake()
        {
            base.Awake();
        }
    }
}
