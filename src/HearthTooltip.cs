using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OdinsHearth;

/// <summary>
/// Clones Valheim's own tooltip and shows Odin's hearth report in it, so the look, the
/// border and the background are the same as on every other tooltip in the game.
///
/// The report is written live, refreshed twice a second. Pressing the key again closes
/// it, or brings it back while it fades, and the refreshes never reset the scroll.
/// </summary>
internal class HearthTooltip : MonoBehaviour
{
    private const float RefreshInterval = 0.5f;

    private GameObject _tooltip;
    private RectTransform _panel;
    private TMP_Text _topic;
    private TMP_Text _text;
    private CanvasGroup _group;

    // The text takes however much room it needs, so the panel has to stop somewhere.
    // Past the configured screen fraction the text sits in a masked viewport and the
    // rest is reached with the wheel or the page keys.
    private RectTransform _viewport;
    private LayoutElement _viewportLayout;
    private RectTransform _content;
    private float _scroll;
    private float _maxScroll;
    private int _fittedForScreen;

    /// <summary>Set for a frame to interrupt the wheel in Valheim's camera, so scrolling the report doesn't also zoom the camera.</summary>
    internal static bool WheelCaptured;

    private float _shownAt;
    private float _fadeOutStart = -1f;
    private float _fadeOutLength;
    private float _nextRefresh;
    private readonly Vector3[] _corners = new Vector3[4];

    private void LateUpdate()
    {
        bool canShow = CanShow();

        if (canShow && ShowKeyDown())
        {
            if (IsOpen() && !IsFading())
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        // Cleared every frame before Scroll can set it again, so the camera gets the wheel back on
        // the first frame the panel stops scrolling.
        WheelCaptured = false;

        // Hidden rather than destroyed, so the clone and its scrollable viewport are reused on the
        // next open.
        if (!canShow || !IsOpen())
        {
            Hide();
            return;
        }

        // Creation can fail while the inventory or its tooltip prefab isn't there yet; it is tried
        // again every frame until it works.
        if (_tooltip == null && !CreateTooltip())
        {
            return;
        }

        if (Time.time >= _nextRefresh)
        {
            // Open sets this to 0, so a fresh open refreshes on its first frame and then every
            // half second.
            _nextRefresh = Time.time + RefreshInterval;

            HearthReport report = Comfort.Compute();
            if (report == null)
            {
                // Tried again next frame, so the panel stays hidden until there is a report
                // rather than coming back with the last one.
                _nextRefresh = 0f;
                Hide();
                return;
            }

            if (!_tooltip.activeSelf)
            {
                _tooltip.SetActive(true);
                _tooltip.transform.SetAsLastSibling();
            }

            string title = HearthText.Title(report);
            _topic.text = title;
            _text.text = HearthText.Body(report);

            // The viewport copies the text's size when it is made, so the layout has to be current
            // before MakeScrollable reads it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);
            if (_viewport == null)
            {
                MakeScrollable();
            }
            Fit();

            // First leave off the hint, to see whether everything fits. Only if it
            // doesn't is the hint added to the title and the panel fitted again.
            if (_maxScroll > 0f)
            {
                // The hint can make the title wrap and the chrome taller, which changes the room
                // left for the text, hence the second Fit.
                _topic.text = title + HearthText.ScrollHint;
                Fit();
            }
        }
        else if (_viewport != null && Screen.height != _fittedForScreen)
        {
            // The cap is worked out from the screen's height in pixels, so a change of it
            // while the panel is open has to be followed between refreshes.
            Fit();
        }

        // Also reached on frames without a refresh, to show the panel again if it was hidden while
        // open.
        if (!_tooltip.activeSelf)
        {
            _tooltip.SetActive(true);
            _tooltip.transform.SetAsLastSibling();
        }

        Scroll();

        // Alpha is set before Place, which only moves the panel and leaves its opacity as it is.
        _group.alpha = Alpha();
        Place();
    }

    private void OnDestroy()
    {
        if (_tooltip != null)
        {
            Destroy(_tooltip);
        }
    }

    // Visible while the fade-out is running too, so ShowKey can bring the panel back during it.
    private bool IsOpen() => Time.time < _fadeOutStart + _fadeOutLength;

    // Open but on the way out: the state ShowKey toggles from, which is not "closed".
    private bool IsFading() => Time.time >= _fadeOutStart;

    private void Open()
    {
        // Fade in from wherever the current fade, if any, had got to, so pressing it while
        // it's fading doesn't jump the panel back to full opacity first.
        float alpha = IsOpen() ? Alpha() : 0f;
        // Backdating the start puts the fade-in part way through. For example, alpha 0.5 with a
        // 0.3 s fade-in starts it 0.15 s ago.
        _shownAt = Time.time - (alpha * Plugin.FadeInSeconds.Value);
        _fadeOutStart = Time.time + Plugin.ShowSeconds.Value;
        _fadeOutLength = Plugin.FadeOutSeconds.Value;
        // Forces an immediate refresh, so a reopened panel never shows an old report.
        _nextRefresh = 0f;

        // Coming from closed, not just back from a fade-out, so the visit starts as if nothing had happened.
        if (alpha == 0f)
        {
            HearthText.NewVisit();
            _scroll = 0f;
        }
    }

    private void Close()
    {
        _fadeOutStart = Time.time;
        // Closing reuses the fade-in length, so a close is as quick as an open rather than taking
        // the long fade-out.
        _fadeOutLength = Plugin.FadeInSeconds.Value;
    }

    private float Alpha()
    {
        float fadeIn = Plugin.FadeInSeconds.Value;
        // A zero fade-in counts as already faded in, so there is no division by zero.
        float fadedIn = fadeIn > 0f ? Mathf.Clamp01((Time.time - _shownAt) / fadeIn) : 1f;
        // With a zero fade-out length it switches straight from fully visible to gone at the
        // fade-out start.
        float fadedOut = _fadeOutLength > 0f
            ? Mathf.Clamp01((Time.time - _fadeOutStart) / _fadeOutLength)
            : (IsFading() ? 1f : 0f);
        // Both parts run from 0 to 1. For example, fully faded in and half way out gives 1 × 0.5 =
        // 0.5.
        return fadedIn * (1f - fadedOut);
    }

    // Held back while dead, in a menu, on the map or typing, so chat can't toggle it.
    private static bool CanShow()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || !HudVisible())
        {
            return false;
        }

        return !InventoryGui.IsVisible()
            && !Menu.IsVisible()
            && !Minimap.IsOpen()
            && !TextInput.IsVisible()
            && !Console.IsVisible()
            && (Chat.instance == null || !Chat.instance.HasFocus());
    }

    // The HUD counts as shown only if it exists, the player hasn't hidden it, and it is visible.
    private static bool HudVisible()
    {
        return Hud.instance != null
            && !Hud.IsUserHidden()
            && Hud.instance.IsVisible();
    }

    private static bool ShowKeyDown()
    {
        KeyboardShortcut key = Plugin.ShowKey.Value;
        // An unbound key (None) never opens the panel. The main key has to go down this frame
        // while every modifier is held.
        if (key.MainKey == KeyCode.None || !ZInput.GetKeyDown(key.MainKey, false))
        {
            return false;
        }

        foreach (KeyCode modifier in key.Modifiers)
        {
            if (!ZInput.GetKey(modifier, false))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Centres the tooltip panel's bottom on the configured point.</summary>
    private void Place()
    {
        var target = new Vector2(
            Plugin.PositionX.Value * Screen.width,
            Plugin.PositionY.Value * Screen.height);

        _tooltip.transform.position = target;

        // Measured after the move, since it's positioned from its own bottom centre.
        _panel.GetWorldCorners(_corners);
        // Corners 0 and 3 are bottom-left and bottom-right; their midpoint is the bottom centre,
        // whose difference from the target is then applied.
        var bottomCentre = (Vector2)((_corners[0] + _corners[3]) / 2f);
        _tooltip.transform.position += (Vector3)(target - bottomCentre);

        // Applied last, so an extreme position or a tall panel is pulled back on screen after the
        // bottom-centre alignment.
        Utils.ClampUIToScreen(_panel);
    }

    // The clone goes under the inventory's root canvas, next to the game's own tooltips.
    private bool CreateTooltip()
    {
        GameObject prefab = FindTooltipPrefab();
        if (prefab == null)
        {
            return false;
        }

        Canvas canvas = InventoryGui.instance.GetComponentInParent<Canvas>()?.rootCanvas;
        if (canvas == null)
        {
            return false;
        }

        // Parented to the root canvas, so it draws at the game's UI scale. Fit divides by that
        // canvas's scale factor.
        _tooltip = Instantiate(prefab, canvas.transform);
        _tooltip.name = "OdinsHearth";

        _panel = _tooltip.transform.GetChild(0) as RectTransform;
        _topic = Utils.FindChild(_tooltip.transform, "Topic", Utils.IterativeSearchType.DepthFirst)?.GetComponent<TMP_Text>();
        _text = Utils.FindChild(_tooltip.transform, "Text", Utils.IterativeSearchType.DepthFirst)?.GetComponent<TMP_Text>();

        // Without all three parts there is nothing to write into; the clone is dropped so the next
        // frame tries again.
        if (_panel == null || _topic == null || _text == null)
        {
            Destroy(_tooltip);
            _tooltip = null;
            return false;
        }

        foreach (Graphic graphic in _tooltip.GetComponentsInChildren<Graphic>(true))
        {
            // The panel must not catch clicks or hover meant for the game behind it.
            graphic.raycastTarget = false;
        }

        // One CanvasGroup fades the whole clone; it never takes input.
        _group = _tooltip.GetComponent<CanvasGroup>();
        if (_group == null)
        {
            _group = _tooltip.AddComponent<CanvasGroup>();
        }
        _group.interactable = false;
        _group.blocksRaycasts = false;
        _group.alpha = 0f;

        return true;
    }

    /// <summary>
    /// Moves the text into a masked viewport of its own, in the text's place in the layout,
    /// so the part that doesn't fit can be scrolled.
    /// </summary>
    private void MakeScrollable()
    {
        var text = (RectTransform)_text.transform;
        // Read before the text is reparented, as a fallback width when the text has no preferred
        // width of its own.
        float wrapAt = text.rect.width;
        LogLayoutOnce(text);

        var viewportObject = new GameObject("Scroll", typeof(RectTransform), typeof(RectMask2D), typeof(LayoutElement));
        _viewport = (RectTransform)viewportObject.transform;
        _viewport.SetParent(text.parent, false);
        _viewport.SetSiblingIndex(text.GetSiblingIndex());
        _viewport.anchorMin = text.anchorMin;
        _viewport.anchorMax = text.anchorMax;
        _viewport.pivot = text.pivot;
        _viewport.anchoredPosition = text.anchoredPosition;
        _viewport.sizeDelta = text.sizeDelta;

        _viewportLayout = viewportObject.GetComponent<LayoutElement>();
        // Outranks the layout elements of the same level, so the layout takes its sizes from the
        // values set here.
        _viewportLayout.layoutPriority = 10;

        // The text's own LayoutElement goes: it would pin the layout's idea of the viewport to
        // the whole of the text, which is the thing being worked around.
        var textLayout = _text.GetComponent<LayoutElement>();
        _viewportLayout.preferredWidth = textLayout != null && textLayout.preferredWidth > 0f ? textLayout.preferredWidth : wrapAt;
        // -1 means unset in Unity's layout system, so the layout falls back to its defaults.
        _viewportLayout.minWidth = textLayout != null ? textLayout.minWidth : -1f;
        _viewportLayout.flexibleWidth = textLayout != null ? textLayout.flexibleWidth : -1f;
        if (textLayout != null)
        {
            textLayout.ignoreLayout = true;
        }
        // A size fitter on the text would keep resizing it against the height Fit sets.
        foreach (ContentSizeFitter fitter in _text.GetComponents<ContentSizeFitter>())
        {
            fitter.enabled = false;
        }

        _content = text;
        _content.SetParent(_viewport, false);
        // Anchored to the viewport's top, so a positive anchored Y moves the text up and reveals
        // lower lines.
        _content.anchorMin = new Vector2(0f, 1f);
        _content.anchorMax = new Vector2(1f, 1f);
        _content.pivot = new Vector2(0.5f, 1f);
        _content.sizeDelta = new Vector2(0f, text.rect.height);
        _content.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Fits the panel to a screen fraction: sizes the text's box to its wrapped height, takes
    /// what the rest of the panel needs off that, and scrolls the overflow with the height left
    /// over. The text's own height is what's wrapped, so what's visible at scroll 0 is its top.
    /// </summary>
    private void Fit()
    {
        // Remembered so a change of the screen's height can be caught and followed.
        _fittedForScreen = Screen.height;

        LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);

        float wrapAt = _viewport.rect.width;
        // Before the layout has given the viewport a width there is nothing to wrap against, and
        // the old fit stays.
        if (wrapAt < 1f)
        {
            return;
        }

        float textHeight = _text.GetPreferredValues(_text.text, wrapAt, 0f).y;
        _content.sizeDelta = new Vector2(0f, textHeight);

        // The cap is in screen pixels; the root canvas's scale factor turns it into canvas units.
        Canvas canvas = _tooltip.GetComponentInParent<Canvas>()?.rootCanvas;
        float scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;

        // Chrome is whatever the panel needs besides the viewport: title, padding and border.
        float chrome = _panel.rect.height - _viewport.rect.height;
        float max = Screen.height * Plugin.MaxHeight.Value / scale;
        // Never taller than the text, and at least 60 units even when chrome eats the cap. For
        // example, a 1080-pixel screen at 0.5 with scale 1 and 100 units of chrome gives 440.
        float height = Mathf.Min(textHeight, Mathf.Max(60f, max - chrome));
        _viewportLayout.minHeight = height;
        _viewportLayout.preferredHeight = height;
        if (!Mathf.Approximately(_viewport.anchorMin.y, _viewport.anchorMax.y))
        {
            // A stretched viewport takes its height from the layout; only a fixed one is sized here.
            height = _viewport.rect.height;
        }
        else
        {
            _viewport.sizeDelta = new Vector2(_viewport.sizeDelta.x, height);
        }

        // Text shorter than the viewport gives 0, which turns scrolling off.
        _maxScroll = Mathf.Max(0f, textHeight - height);
        ApplyScroll();

        LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);
    }

    /// <summary>
    /// Scrolls with the wheel, a few lines at a time, or with PageUp/PageDown, most of the
    /// viewport at a time, and tells the camera to leave the wheel alone this frame. Left
    /// alone while building, where the wheel belongs to the build tools.
    /// </summary>
    private void Scroll()
    {
        // No scrolling while fading, so the wheel goes back to the camera as soon as the panel
        // starts to leave.
        if (_viewport == null || _maxScroll <= 0f || IsFading())
        {
            return;
        }

        Player player = Player.m_localPlayer;
        if (player == null || player.InPlaceMode())
        {
            return;
        }

        WheelCaptured = true;
        // For example, a 20-point font moves 72 units a notch.
        float line = _text.fontSize * 3.6f;
        float wheel = ZInput.GetMouseScrollWheel();
        if (wheel > 0f || ZInput.GetKeyDown(KeyCode.PageUp, false))
        {
            // Page steps are 90% of the viewport, so one line of context stays in view.
            _scroll -= wheel > 0f ? line : _viewport.rect.height * 0.9f;
        }
        else if (wheel < 0f || ZInput.GetKeyDown(KeyCode.PageDown, false))
        {
            _scroll += wheel < 0f ? line : _viewport.rect.height * 0.9f;
        }
        ApplyScroll();
    }

    private void ApplyScroll()
    {
        _scroll = Mathf.Clamp(_scroll, 0f, _maxScroll);
        _content.anchoredPosition = new Vector2(0f, _scroll);
    }

    private static bool _loggedLayout;

    /// <summary>
    /// Written once to the log: the chain from the text up to the canvas, with each level's
    /// size and components, to show how the cloned tooltip is put together.
    /// </summary>
    private void LogLayoutOnce(RectTransform textRect)
    {
        if (_loggedLayout)
        {
            return;
        }
        _loggedLayout = true;

        var trace = new System.Text.StringBuilder("Tooltip layout:");
        // Stops at the canvas the clone was put under, so only the clone's own levels are listed.
        for (Transform t = textRect; t != null && t != _tooltip.transform.parent; t = t.parent)
        {
            trace.Append("\n  ").Append(t.name).Append(' ').Append(((RectTransform)t).rect.size).Append(':');
            foreach (Component c in t.GetComponents<Component>())
            {
                trace.Append(' ').Append(c.GetType().Name);
            }
        }

        Plugin.Log.LogInfo(trace.ToString());
    }

    // The inventory's item slots carry the game's tooltip prefab; any other tooltip under the
    // inventory will do if they don't.
    private static GameObject FindTooltipPrefab()
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui == null)
        {
            return null;
        }

        // The slot prefab is searched including inactive children, since the tooltip component may
        // sit on a disabled object.
        UITooltip proto = gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null
            ? gui.m_playerGrid.m_elementPrefab.GetComponentInChildren<UITooltip>(true)
            : null;
        if (proto != null && proto.m_tooltipPrefab != null)
        {
            return proto.m_tooltipPrefab;
        }

        foreach (UITooltip candidate in gui.GetComponentsInChildren<UITooltip>(true))
        {
            if (candidate.m_tooltipPrefab != null)
            {
                return candidate.m_tooltipPrefab;
            }
        }

        return null;
    }

    private void Hide()
    {
        if (_tooltip != null && _tooltip.activeSelf)
        {
            _tooltip.SetActive(false);
        }
    }
}
