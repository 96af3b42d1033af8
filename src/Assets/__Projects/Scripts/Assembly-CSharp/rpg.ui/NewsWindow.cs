/*
 * Window that lists news items from the server config as clickable widgets, with vertical
 * navigation over them and an AutoScroll running while open. OnOpenWindow creates the widgets,
 * OnCloseWindow destroys them, and ManualUpdate advances the scroller.
 */
using System.Collections.Generic;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class NewsWindow : Window
    {
        [SerializeField]
        private NewsWidget _WidgetPrefab;
        [SerializeField]
        private RectTransform _News;
        [SerializeField]
        private ScrollRect _NewsScrollRect;

        private List<NewsWidget> m_widgets = new List<NewsWidget>();
        private AutoScroll m_autoScroll = new AutoScroll();


        protected override void OnOpenWindow()
        {
            App.ServerConfigData configData = App.serverConfigData;
            if(configData != null && configData.news != null && configData.news.items != null)
            {
                // Each item uses the current language's entry and falls back to "en". It is
                // skipped if it has no localizations, neither entry, or empty text.
                foreach(var item in configData.news.items)
                {
                    if(item.localizations != null)
                    {
                        if(!item.localizations.TryGetValue(Localization.currentLanguageShort, out var localization))
                        {
                            if(!item.localizations.TryGetValue("en", out localization))
                            {
                                continue;
                            }
                        }

                        if(!string.IsNullOrEmpty(localization.text))
                        {
                            NewsWidget widget = Instantiate(_WidgetPrefab);
                            widget.Init(localization.text, localization.url);
                            // Activated before navigation is built, because the builder skips
                            // children whose own active flag is off.
                            widget.gameObject.SetActive(true);
                            // Passing false keeps the prefab's local position, rotation and scale
                            // rather than its world transform.
                            widget.transform.SetParent(_News, false);

                            m_widgets.Add(widget);
                        }
                    }
                }
            }

            // Not recursive, so only direct children of _News that carry a Selectable themselves
            // are linked.
            NavigationBuilder builder = new NavigationBuilder(_News.gameObject);
            builder.BuildNavigation(NavigationBuilder.NavigationMode.Vertical);
            builder.SelectFirst();

            // Scroll
            m_autoScroll.Init(_NewsScrollRect, 0.2f, 0.75f, true);

            // A vertical normalized position of 1 is the top of the list.
            _NewsScrollRect.verticalNormalizedPosition = 1f;

            base.OnOpenWindow();
        }

        protected override void OnCloseWindow()
        {
            // Widgets are destroyed and forgotten so the next open builds a fresh list.
            m_widgets.ForEach(w => ObjectHelper.Destroy(w));
            m_widgets.Clear();

            base.OnCloseWindow();
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);

            m_autoScroll.Update(dt);
        }
    }
}
