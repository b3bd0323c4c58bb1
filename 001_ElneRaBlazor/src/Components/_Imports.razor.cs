/*
 * Holds no logic; Execute has an empty body and does nothing.
 */
namespace ElneRa.Blazor.Components {
    public class _Imports {
        protected void Execute() {
        }
    }
}
