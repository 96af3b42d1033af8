/*
 * Wires explicit Unity UI directional navigation between the Selectable children of one
 * GameObject. A builder is configured through chained setters. BuildNavigation then collects the
 * eligible children into m_elements in hierarchy order and overwrites each one's Navigation
 * according to the mode, linking every element to its list neighbours. SelectFirst can then focus
 * the first usable element. Static helpers edit single links, or bridge the links around a hidden
 * control so the neighbours on either side point at each other.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Navigation = UnityEngine.UI.Navigation;

namespace rpg.ui
{
    public class NavigationBuilder
    {
        /// <summary>
        /// Matrix uses the mode parameter as the row length; Manual keeps each element's existing
        /// navigation.
        /// </summary>
        public enum NavigationMode
        {
            Horizontal,
            Vertical,
            Matrix,
            Manual
        }

        private GameObject m_gameObject;

        private List<Selectable> m_elements = new List<Selectable>();
        private NavigationMode m_navigationMode = NavigationMode.Vertical;
        /// <summary>
        /// Row length for Matrix mode; the other modes ignore it.
        /// </summary>
        private int m_navigationParam = 0;
        /// <summary>
        /// When true, non-interactable selectables are collected too, and SelectFirst may focus
        /// one.
        /// </summary>
        private bool m_selectNotInteractable = false;
        private bool m_includeNotActive = false;
        /// <summary>
        /// When true, neighbour lookup wraps from the last element to the first and back.
        /// </summary>
        private bool m_circular = false;


        public static NavigationBuilder Create(GameObject go)
        {
            return new NavigationBuilder(go);
        }


        public NavigationBuilder(GameObject go)
        {
            m_gameObject = go;
        }

        public NavigationBuilder SetNavigationMode(NavigationMode navigationMode, int param = 0)
        {
            m_navigationMode =  navigationMode;
            m_navigationParam = param;
            return this;
        }

        /// <summary>
        /// Uses the mode stored by SetNavigationMode. When recursive is true, selectables nested
        /// below the direct children are collected as well.
        /// </summary>
        public NavigationBuilder BuildNavigation(bool recursive = false)
        {
            FindElements(recursive);
            CreateNavigation(m_navigationMode, m_navigationParam);
            return this;
        }

        /// <summary>
        /// Uses the given mode without storing it and only looks at direct children.
        /// </summary>
        public NavigationBuilder BuildNavigation(NavigationMode navigationMode, int param = 0)
        {
            FindElements(false);
            CreateNavigation(navigationMode, param);
            return this;
        }

        /// <summary>
        /// Works on the list collected by the last BuildNavigation call and does nothing if that
        /// list is empty. Unless m_selectNotInteractable is set, it picks the first interactable
        /// element and does nothing if there is none.
        /// </summary>
        public NavigationBuilder SelectFirst()
        {
            if(m_elements.Count == 0)
            {
                return this;
            }

            if(m_selectNotInteractable)
            {
                UI.Select(m_elements[0].gameObject);
            } else
            {
                Selectable s = m_elements.FirstOrDefault(e => e.interactable);
                if(s != null)
                {
                    UI.Select(s.gameObject);
                }
            }
            return this;
        }

        public Selectable[] selectables
        {
            get
            {
                // Returns a copy, so changing the array does not affect the builder.
                return m_elements.ToArray();
            }
        }

        public NavigationBuilder SetIncludeNotActive(bool includeNotActive)
        {
            m_includeNotActive = includeNotActive;
            return this;
        }

        private void FindElements(bool recursive)
        {
            // The list is rebuilt on every build, so repeated builds do not accumulate duplicates.
            m_elements.Clear();
            FindElements(m_gameObject.transform, recursive);
        }

        private void FindElements(Transform t, bool recursive)
        {
            foreach(Transform child in t)
            {
                // An inactive child is skipped together with everything below it, because the
                // recursion further down is skipped too.
                if(!m_includeNotActive && !child.gameObject.activeSelf)
                {
                    continue;
                }

                // A nested Window and its whole subtree are left out.
                if(child.GetComponent<Window>())
                {
                    continue;
                }

                var selectable = child.GetComponent<Selectable>();
                // A selectable is collected only if it is enabled, interactable unless
                // m_selectNotInteractable is set, and not in navigation mode None. Children
                // without one are still searched when recursive.
                if(selectable && selectable.enabled)
                {
                    if(m_selectNotInteractable || selectable.interactable)
                    {
                        if(selectable.navigation.mode != Navigation.Mode.None)
                        {
                            m_elements.Add(selectable);
                        }
                    }
                }

                if(recursive)
                {
                    FindElements(child, recursive);
                }
            }
        }

        private void CreateNavigation(NavigationMode navigationMode, int param)
        {
            // Each element's Navigation is replaced wholesale, so hand-set links are lost except
            // in Manual mode.
            for(int eIndex = 0; eIndex < m_elements.Count; eIndex++)
            {
                Selectable next = null;
                Selectable previous = null;
                // next and previous stay null at the ends of the list unless m_circular is set.
                FindNeighbours(eIndex, m_elements, ref next, ref previous);
                Navigation navigation;

                switch(navigationMode)
                {
                    case NavigationMode.Vertical:
                    {
                        navigation = new Navigation() {
                            mode = Navigation.Mode.Explicit,
                            selectOnUp = previous,
                            selectOnDown = next,
                        };
                    }
                    break;

                    case NavigationMode.Horizontal:
                    {
                        navigation = new Navigation() {
                            mode = Navigation.Mode.Explicit,
                            selectOnLeft = previous,
                            selectOnRight = next,
                        };
                    }
                    break;

                    case NavigationMode.Matrix:
                    {
                        // Left and right follow list order, so the last element of a row moves
                        // right to the first element of the next row. Up and down jump by param.
                        // Example: with param 3 and 7 elements, element 4 goes up to element 1 and
                        // has no down link, since index 7 is past the end. A param of 0 makes up
                        // and down point at the element itself.
                        navigation = new Navigation() {
                            mode = Navigation.Mode.Explicit,
                            selectOnLeft = previous,
                            selectOnRight = next,
                            selectOnUp = eIndex - param >= 0 ? m_elements[eIndex - param] : null,
                            selectOnDown = m_elements.Count() > eIndex + param ? m_elements[eIndex + param] : null,
                        };
                    }
                    break;

                    case NavigationMode.Manual:
                    {
                        // Writing back the element's own value leaves its links unchanged.
                        navigation = m_elements[eIndex].navigation;
                    }
                    break;

                    default:
                    {
                        navigation = new Navigation() {
                            mode = Navigation.Mode.Explicit
                        };
                    }
                    break;
                }
                m_elements[eIndex].navigation = navigation;
            }
        }

        /// <summary>
        /// Example with m_circular and four elements: index 3 gets next 0, and index 0 gets
        /// previous 3.
        /// </summary>
        private void FindNeighbours(int i, List<Selectable> elements, ref Selectable next, ref Selectable previous)
        {
            var nextIndex = i + 1;
            var previousIndex = i - 1;

            if(m_circular)
            {
                nextIndex %= elements.Count;
                previousIndex = previousIndex < 0 ? elements.Count - 1 : previousIndex;
                next = elements[nextIndex];
                previous = elements[previousIndex];
                return;
            }

            if(nextIndex < elements.Count)
            {
                next = elements[nextIndex];
            }
            if(previousIndex >= 0)
            {
                previous = elements[previousIndex];
            }
        }


        /// <summary>
        /// Always recursive with param 0, so Matrix mode here would link up and down to each
        /// element itself. A null or destroyed object is ignored.
        /// </summary>
        public static void BuildNavigation(GameObject go, NavigationMode mode, bool selectFirst)
        {
            if(!go)
            {
                return;
            }

            NavigationBuilder builder = new NavigationBuilder(go);
            builder.SetNavigationMode(mode);
            builder.BuildNavigation(true);
            if(selectFirst)
            {
                builder.SelectFirst();
            }
        }

        public static void SetUp(Selectable control, Selectable s)
        {
            if(!control)
            {
                return;
            }

            // Navigation is a struct, so it is copied, changed and assigned back; editing only the
            // copy would not reach the control. A null control is ignored, and a null s clears the
            // link.
            Navigation n = control.navigation;
            n.selectOnUp = s;
            control.navigation = n;
        }

        public static void SetDown(Selectable control, Selectable s)
        {
            if(!control)
            {
                return;
            }

            Navigation n = control.navigation;
            n.selectOnDown = s;
            control.navigation = n;
        }

        public static void SetLeft(Selectable control, Selectable s)
        {
            if(!control)
            {
                return;
            }

            Navigation n = control.navigation;
            n.selectOnLeft = s;
            control.navigation = n;
        }

        public static void SetRight(Selectable control, Selectable s)
        {
            if(!control)
            {
                return;
            }

            Navigation n = control.navigation;
            n.selectOnRight = s;
            control.navigation = n;
        }

        /// <summary>
        /// Hides the control first, then reconnects its neighbours so navigation skips it.
        /// </summary>
        public static void Deactivate(Selectable control)
        {
            if (!control)
            {
                return;
            }

            control.gameObject.SetActive(false);
            FixNavigationOnDelete(control);
        }

        public static void FixNavigationOnDelete(Selectable deletedControl)
        {
            if(!deletedControl)
            {
                return;
            }

            // Links each pair of opposite neighbours to each other. Example: with A above B above
            // C, removing B sets A's down link to C and C's up link to A. If one side is missing,
            // the link on the other side is cleared. The removed control's own links are left as
            // they were.
            Navigation n = deletedControl.navigation;
            SetDown(n.selectOnUp, n.selectOnDown);
            SetUp(n.selectOnDown, n.selectOnUp);
            SetRight(n.selectOnLeft, n.selectOnRight);
            SetLeft(n.selectOnRight, n.selectOnLeft);
        }
    }
}
