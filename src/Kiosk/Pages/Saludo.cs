/*
 * Page at /saludo/{Box} that shows the Box value in a full-width success banner. It starts a
 * one-shot timer on initialization that returns the browser to the root route after fifteen
 * seconds.
 */
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PrivoTra.Kiosk.Pages
{
    [Route("/saludo/{Box}")]
    public class Saludo : ComponentBase
    {
        [Parameter]
        public string Box { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        private Timer timer;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "alert-success text-center");
            __builder.AddAttribute(2, "style", "height:80vh; width:100%;");
            __builder.OpenElement(3, "h1");
            __builder.AddAttribute(4, "style", "padding-top:20%;");
            __builder.AddContent(5, "BOX: ");
            __builder.AddContent(6, Box);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // A due time of 15000 ms with an infinite period fires retorno exactly once. The field
            // keeps the timer referenced so it is not garbage-collected before firing.
            timer = new Timer(retorno, null, 15000, Timeout.Infinite);
        }

        protected void retorno(object state)
        {
            // Runs on a thread-pool thread, not the component's render context.
            Nav.NavigateTo("/", false);
        }
    }
}
