/*
 * Root component that hands all routing to the framework Router. It scans this assembly for
 * routable pages and, when an address matches, renders the matched page through RouteView with the
 * route data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace PrivoTra.Client
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => (builder2) =>
            {
                builder2.OpenComponent<RouteView>(3);
                builder2.AddAttribute(4, "RouteData", routeData);
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
