/*
 * Tints a tracked list of renderers with a color through a shader property and later restores a
 * default color. AddHighglight and RemoveHighglight maintain the list, Highlight applies a color
 * and starts a WaitTimer, and Update, called repeatedly, puts the default back whenever the timer
 * converts to true.
 */
using System.Collections.Generic;
using UnityEngine;
using pellavel;

namespace rpg
{    
    //-----------------------------------------------------------------------------

    public class ObjectHighlighter
    {        
        List<Renderer> m_renderers     = new List<Renderer>();
        WaitTimer m_timer;

        public bool complete                    { get { return m_timer == null || m_timer.fired; } }

        Color m_defaultColor                    = Color.black;

        //-----------------------------------------------------------------------------

        public void SetDefaultColor(Color color)
        {
            m_defaultColor = color;
            // Only applies the new default straight away when no timer exists or it has fired, so
            // a running highlight is not overwritten.
            if (complete == true)
                SetColor(m_defaultColor);
        }

        public void Clear()
        {
            // Colors are reset before the list is emptied; otherwise the dropped renderers would
            // keep the highlight.
            SetColor(m_defaultColor);
            m_renderers.Clear();
            m_timer = null;
        }

        public void AddHighglight(Renderer[] renderers)
        {
            if (renderers == null)
                return;

            foreach(Renderer r in renderers)
                if (r) m_renderers.Add(r);
        }

        public void RemoveHighglight(Renderer[] renderers)
        {
            if (renderers == null)
                return;

            foreach(Renderer r in renderers)
            {
                if (r)
                {
                    // Only the first match is removed, so a renderer added twice stays tracked
                    // once.
                    int index   = m_renderers.IndexOf(r);
                    if (index != -1)
                        m_renderers.RemoveAt(index);
                }
            }
        }

        public void Highlight(Color c, float duration)
        {            
            SetColor(c);
            m_timer = new WaitTimer(duration);
        }

        public void Update()
        {
            if (m_timer)
                SetColor(m_defaultColor);
        }

        void SetColor(Color c)
        {
            foreach(Renderer r in m_renderers)
            {
                // Skips destroyed renderers and those without a material.
                if (r && r.material)
                    r.material.SetColor(Shaders.highlightColor, c);
            }
        }
    }    
}
