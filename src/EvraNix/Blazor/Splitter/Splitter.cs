/*
 * Renders two panels divided by a focusable bar in a flex layout, where the first panel's share is
 * a percentage and the second panel fills the rest. Size is parsed once at initialization. After
 * the first render a JavaScript module is imported and given the container and a .NET reference;
 * pressing the bar asks that module to run the drag, and it calls back UpdateSize and EndDrag.
 * Arrow keys, double-click and the optional collapse buttons change the same percentage or
 * collapse state directly. Each change is reported through SizeChanged as a percent string, and
 * each collapse through OnCollapse with the panel index.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvraNix.Blazor.Splitter;

public class Splitter : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Captured in BuildRenderTree and passed to every JavaScript call so the module acts on this
    /// instance's container; it refers to a real element only after the first render.
    /// </summary>
    private ElementReference _containerRef;
    /// <summary>
    /// Lets JavaScript call UpdateSize and EndDrag; DisposeAsync releases it.
    /// </summary>
    private DotNetObjectReference<Splitter>? _dotNetRef;
    /// <summary>
    /// Null until the first render has imported the module, so pointer presses before then are
    /// ignored and DisposeAsync skips the JavaScript cleanup.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Only adds a CSS class to the bar; set on pointer-down and cleared by EndDrag.
    /// </summary>
    private bool _isDragging;
    private bool _isCollapsed;
    /// <summary>
    /// First panel's share of the container, kept between 0 and 100; the second panel takes the
    /// remainder through flex: 1.
    /// </summary>
    private double _currentSizePercent = 50;
    /// <summary>
    /// Restored when a collapse is undone, so collapsing and restoring a 30% split returns it to
    /// 30%.
    /// </summary>
    private double _sizeBeforeCollapse = 50;
    /// <summary>
    /// Every path that ends a collapse also resets this to -1.
    /// </summary>
    private int _collapsedPanel = -1; // -1=none, 0=first, 1=second

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter] public Orientation Orientation { get; set; } = Orientation.Horizontal;
    [Parameter] public string Size { get; set; } = "50%";
    [Parameter] public string BarSize { get; set; } = "4px";
    [Parameter] public string? Min1 { get; set; }
    [Parameter] public string? Max1 { get; set; }
    [Parameter] public string? Min2 { get; set; }
    [Parameter] public string? Max2 { get; set; }
    [Parameter] public bool Collapsible { get; set; } = false;
    [Parameter] public bool? ShowCollapseButtons { get; set; }

    /// <summary>
    /// When ShowCollapseButtons is true the buttons collapse panels even if Collapsible is false,
    /// since ToggleCollapse does not check Collapsible.
    /// </summary>
    private bool ShouldShowCollapseButtons => ShowCollapseButtons ?? Collapsible;
    [Parameter] public RenderFragment? FirstPanel { get; set; }
    [Parameter] public RenderFragment? SecondPanel { get; set; }
    [Parameter] public EventCallback<string> SizeChanged { get; set; }
    [Parameter] public EventCallback<int> OnCollapse { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// With Horizontal and a null Class this yields "splitter splitter-horizontal"; Trim drops the
    /// trailing space.
    /// </summary>
    private string ContainerClass => $"splitter splitter-{Orientation.ToString().ToLowerInvariant()} {Class}".Trim();

    private string ContainerStyle
    {
        get
        {
            // Style is appended last, so its declarations override these defaults for the same
            // property.
            var style = "display: flex; width: 100%; height: 100%;";
            if (Orientation == Orientation.Vertical)
                style += " flex-direction: column;";
            if (!string.IsNullOrEmpty(Style))
                style += $" {Style}";
            return style;
        }
    }

    private string BarClass
    {
        get
        {
            var cls = "splitter-bar";
            if (_isDragging) cls += " splitter-bar-dragging";
            if (Collapsible) cls += " splitter-bar-collapsible";
            return cls;
        }
    }

    private string BarStyle
    {
        get
        {
            // The bar's thickness runs along the flex axis: BarSize sets the width when panels sit
            // side by side and the height when they are stacked, and flex-shrink: 0 keeps the bar
            // from being squeezed.
            var cursor = Orientation == Orientation.Horizontal ? "col-resize" : "row-resize";
            if (Orientation == Orientation.Horizontal)
                return $"width: {BarSize}; cursor: {cursor}; flex-shrink: 0;";
            return $"height: {BarSize}; cursor: {cursor}; flex-shrink: 0;";
        }
    }

    // Invariant culture keeps the decimal point a dot, so 33.5 renders as "33.50%" rather than
    // "33,50%", which CSS and ParseSizeToPercent would reject.
    private string SizeText => string.Create(CultureInfo.InvariantCulture, $"{_currentSizePercent:F2}%");

    private string FirstPanelStyle
    {
        get
        {
            // Collapsing this panel zeroes its size along the axis and hides overflow so its
            // content does not spill over the bar.
            if (_isCollapsed && _collapsedPanel == 0)
            {
                return Orientation == Orientation.Horizontal
                    ? "width: 0; overflow: hidden;"
                    : "height: 0; overflow: hidden;";
            }
            if (_isCollapsed && _collapsedPanel == 1)
            {
                // First panel expanded to fill
                return Orientation == Orientation.Horizontal
                    ? $"flex: 1; min-width: {Min1 ?? "0"}; overflow: auto;"
                    : $"flex: 1; min-height: {Min1 ?? "0"}; overflow: auto;";
            }

            // Normal state: a fixed percentage that does not shrink, bounded by Min1 and Max1 when
            // given; for example 30% with Min1 "100px" never drops below 100px.
            if (Orientation == Orientation.Horizontal)
            {
                var style = $"width: {SizeText}; flex-shrink: 0; overflow: auto;";
                if (Min1 != null) style += $" min-width: {Min1};";
                if (Max1 != null) style += $" max-width: {Max1};";
                return style;
            }
            else
            {
                var style = $"height: {SizeText}; flex-shrink: 0; overflow: auto;";
                if (Min1 != null) style += $" min-height: {Min1};";
                if (Max1 != null) style += $" max-height: {Max1};";
                return style;
            }
        }
    }

    private string SecondPanelStyle
    {
        get
        {
            // Only this panel's own collapse zeroes it; when the first panel collapses, this one
            // keeps flex: 1 and grows into the freed space.
            if (_isCollapsed && _collapsedPanel == 1)
            {
                return Orientation == Orientation.Horizontal
                    ? "width: 0; overflow: hidden;"
                    : "height: 0; overflow: hidden;";
            }
            var style = "flex: 1; overflow: auto;";
            if (Orientation == Orientation.Horizontal)
            {
                if (Min2 != null) style += $" min-width: {Min2};";
                if (Max2 != null) style += $" max-width: {Max2};";
            }
            else
            {
                if (Min2 != null) style += $" min-height: {Min2};";
                if (Max2 != null) style += $" max-height: {Max2};";
            }
            return style;
        }
    }

    protected override void OnInitialized()
    {
        // Size is read only here, so later changes to the Size parameter do not move the bar; from
        // then on the percentage belongs to this component.
        _currentSizePercent = ParseSizeToPercent(Size);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Interop runs once, after the first render, because only then does _containerRef point at
        // an element.
        if (firstRender)
        {
            _dotNetRef = DotNetObjectReference.Create(this);

            // The path points at the static web assets served for this library.
            _jsModule = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvraNix.Blazor.Splitter/splitter.js");

            await _jsModule.InvokeVoidAsync("initSplitter", _containerRef, _dotNetRef, Orientation == Orientation.Horizontal);
        }
    }

    private static double ParseSizeToPercent(string size)
    {
        // Only percentages are understood: "33.5%" gives 33.5 and "150%" clamps to 100, while
        // empty text, "200px" or unparsable text falls back to 50.
        if (string.IsNullOrEmpty(size)) return 50;
        size = size.Trim();
        if (size.EndsWith('%') && double.TryParse(size.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var pct))
            return Math.Clamp(pct, 0, 100);
        return 50;
    }

    private async Task OnBarPointerDown(PointerEventArgs e)
    {
        if (_jsModule == null) return;
        _isDragging = true;
        // Passes startResize the start coordinate along the resize axis and the raw min and max
        // strings; the new size returns through UpdateSize.
        var startPos = Orientation == Orientation.Horizontal ? e.ClientX : e.ClientY;
        await _jsModule.InvokeVoidAsync(
            "startResize",
            _containerRef,
            startPos,
            Orientation == Orientation.Horizontal,
            Min1, Max1, Min2, Max2);
    }

    /// <summary>
    /// Called from JavaScript, so Blazor does not re-render on its own and StateHasChanged is
    /// required. A drag also ends any collapse, because the bar now has an explicit position.
    /// </summary>
    [JSInvokable]
    public async Task UpdateSize(double percent)
    {
        // Clamped again so out-of-range values from script become valid, for example -5 becomes 0.
        _currentSizePercent = Math.Clamp(percent, 0, 100);
        if (_isCollapsed)
        {
            _isCollapsed = false;
            _collapsedPanel = -1;
        }
        await SizeChanged.InvokeAsync(SizeText);
        StateHasChanged();
    }

    [JSInvokable]
    public void EndDrag()
    {
        _isDragging = false;
        StateHasChanged();
    }

    /// <summary>
    /// When not collapsed, a double-click collapses the first panel. When any collapse is active,
    /// including one of the second panel, it restores the saved split. As a UI event handler, the
    /// re-render afterwards is automatic.
    /// </summary>
    private async Task OnBarDoubleClick(MouseEventArgs e)
    {
        if (!Collapsible) return;

        if (_isCollapsed)
        {
            _isCollapsed = false;
            _currentSizePercent = _sizeBeforeCollapse;
            _collapsedPanel = -1;
        }
        else
        {
            _sizeBeforeCollapse = _currentSizePercent;
            _isCollapsed = true;
            _collapsedPanel = 0;
            await OnCollapse.InvokeAsync(0);
        }
        // A collapsed first panel is reported as "0%"; a restore reports the saved size, for
        // example "30.00%".
        await SizeChanged.InvokeAsync(_isCollapsed ? "0%" : SizeText);
    }

    private async Task ToggleCollapse(int panel)
    {
        // Clicking the button of the panel that is already collapsed restores it; otherwise that
        // panel collapses, even if the other panel is collapsed now.
        if (_isCollapsed && _collapsedPanel == panel)
        {
            _isCollapsed = false;
            _currentSizePercent = _sizeBeforeCollapse;
            _collapsedPanel = -1;
        }
        else
        {
            // Saved only from an uncollapsed state, so switching straight from one collapsed panel
            // to the other keeps the original split for the later restore.
            if (!_isCollapsed)
                _sizeBeforeCollapse = _currentSizePercent;
            _isCollapsed = true;
            _collapsedPanel = panel;
            await OnCollapse.InvokeAsync(panel);
        }
        // Collapsed sizes are reported as the first panel's share: "0%" when it is hidden and
        // "100%" when the second panel is hidden.
        await SizeChanged.InvokeAsync(_isCollapsed ? (panel == 0 ? "0%" : "100%") : SizeText);
    }

    private async Task OnBarKeyDown(KeyboardEventArgs e)
    {
        var delta = 0.0;
        var step = 1.0; // 1% per keypress

        // Arrows act only along the bar's axis; other keys, or Up and Down on a horizontal
        // splitter, leave through default and change nothing.
        switch (e.Key)
        {
            case "ArrowLeft" when Orientation == Orientation.Horizontal:
            case "ArrowUp" when Orientation == Orientation.Vertical:
                delta = -step;
                break;
            case "ArrowRight" when Orientation == Orientation.Horizontal:
            case "ArrowDown" when Orientation == Orientation.Vertical:
                delta = step;
                break;
            default:
                return;
        }

        // At a bound the clamp leaves the size unchanged, so 100 + 1 stays 100, and the tolerance
        // check then skips a redundant SizeChanged.
        var newSize = Math.Clamp(_currentSizePercent + delta, 0, 100);
        if (Math.Abs(newSize - _currentSizePercent) > 0.001)
        {
            _currentSizePercent = newSize;
            await SizeChanged.InvokeAsync(SizeText);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // disposeSplitter is called for this container before the module reference is released; a
        // JSDisconnectedException means the browser connection is gone, and it is swallowed.
        if (_jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("disposeSplitter", _containerRef);
                await _jsModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        // Released last, so the reference stays valid while disposeSplitter runs.
        _dotNetRef?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, so each branch uses its own numbers; for
        // example the horizontal arrows use 24–25 and the vertical ones 26–27.
        var horizontal = Orientation == Orientation.Horizontal;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ContainerClass);
        builder.AddAttribute(2, "style", ContainerStyle);
        // The captured container is the element every JavaScript call receives.
        builder.AddElementReferenceCapture(3, value => _containerRef = value);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "splitter-panel splitter-panel-first");
        builder.AddAttribute(6, "style", FirstPanelStyle);
        builder.AddContent(7, FirstPanel);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", BarClass);
        builder.AddAttribute(10, "style", BarStyle);
        builder.AddAttribute(11, "tabindex", "0");
        builder.AddAttribute(12, "role", "separator");
        // ARIA orientation describes the bar itself, so a bar between side-by-side panels is
        // vertical.
        builder.AddAttribute(13, "aria-orientation", horizontal ? "vertical" : "horizontal");
        builder.AddAttribute(14, "aria-valuenow", _currentSizePercent);
        builder.AddAttribute(15, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnBarPointerDown));
        builder.AddAttribute(16, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBarDoubleClick));
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnBarKeyDown));

        // The buttons are children of the bar, so without the stop-propagation attributes their
        // events would also reach the bar's handlers.
        if (ShouldShowCollapseButtons)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "splitter-bar-collapse-button");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(0)));
            // Stopping propagation keeps a button click, press or double-click from also starting a drag or
            // reaching the bar's handlers.
            builder.AddEventStopPropagationAttribute(21, "onclick", true);
            builder.AddEventStopPropagationAttribute(22, "onpointerdown", true);
            builder.AddEventStopPropagationAttribute(23, "ondblclick", true);
            if (horizontal)
            {
                builder.OpenElement(24, "span");
                // The arrow points toward the first panel while clicking would collapse it, and
                // away from it once that panel is collapsed.
                builder.AddContent(25, _isCollapsed && _collapsedPanel == 0 ? "▶" : "◀");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(26, "span");
                builder.AddContent(27, _isCollapsed && _collapsedPanel == 0 ? "▼" : "▲");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "splitter-bar-collapse-button");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(1)));
            builder.AddEventStopPropagationAttribute(31, "onclick", true);
            builder.AddEventStopPropagationAttribute(32, "onpointerdown", true);
            builder.AddEventStopPropagationAttribute(33, "ondblclick", true);
            if (horizontal)
            {
                builder.OpenElement(34, "span");
                // Mirrors the first button: it points toward the second panel until that panel is
                // collapsed.
                builder.AddContent(35, _isCollapsed && _collapsedPanel == 1 ? "◀" : "▶");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(36, "span");
                builder.AddContent(37, _isCollapsed && _collapsedPanel == 1 ? "▲" : "▼");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // The second panel comes after the bar, so in a horizontal splitter it sits to the right
        // and in a vertical one below.
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "splitter-panel splitter-panel-second");
        builder.AddAttribute(40, "style", SecondPanelStyle);
        builder.AddContent(41, SecondPanel);
        builder.CloseElement();

        builder.CloseElement();
    }
}
