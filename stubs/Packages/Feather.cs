// Stand-in for Feather.Blazor.Icons: the two icons the pages use, drawn as a plain glyph in the given Color.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Feather.Blazor.Icons
{
    public abstract class FeatherIcon : ComponentBase
    {
        [Parameter]
        public string Color { get; set; }

        protected abstract string Glyph { get; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "color:" + Color);
            builder.AddContent(2, Glyph);
            builder.CloseElement();
        }
    }

    public class FeatherInfo : FeatherIcon
    {
        protected override string Glyph => "ⓘ";
    }

    public class FeatherTrash2 : FeatherIcon
    {
        protected override string Glyph => "🗑";
    }
}
