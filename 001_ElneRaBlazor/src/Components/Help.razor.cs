using Microsoft.AspNetCore.Components;

namespace ElneRa.Blazor.Components
{
    /// <summary>
    /// Dialog listing the keys the orders board handles.
    /// </summary>
    public partial class Help
    {
        [Parameter] public EventCallback CloseModal { get; set; }
    }
}
