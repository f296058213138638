// Stand-in for CurrieTechnologies.Razor.SweetAlert2: only the members the pages use.
// FireAsync asks the browser's confirm(): OK gives Value "true", Cancel gives Dismiss = Cancel.
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace CurrieTechnologies.Razor.SweetAlert2
{
    public enum SweetAlertIcon
    {
        Warning
    }

    public enum DismissReason
    {
        Cancel
    }

    public class SweetAlertOptions
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public SweetAlertIcon Icon { get; set; }
        public bool ShowCancelButton { get; set; }
        public string ConfirmButtonText { get; set; }
        public string CancelButtonText { get; set; }
    }

    public class SweetAlertResult
    {
        public string Value { get; set; }
        public DismissReason? Dismiss { get; set; }
    }

    public class SweetAlertService
    {
        private readonly IJSRuntime _js;

        public SweetAlertService(IJSRuntime js)
        {
            _js = js;
        }

        public async Task<SweetAlertResult> FireAsync(SweetAlertOptions options)
        {
            // Icon, ShowCancelButton and both button texts are ignored here, unlike SweetAlert2,
            // which shows them in its own dialog.
            if (await _js.InvokeAsync<bool>("confirm", options.Title + "\n" + options.Text))
            {
                return new SweetAlertResult { Value = "true" };
            }
            return new SweetAlertResult { Dismiss = DismissReason.Cancel };
        }
    }
}
