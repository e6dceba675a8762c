// Stand-in for the Facebook SDK for Unity's example scripts: the menu base that draws a menu and shows a call's result.
using System;

namespace Facebook.Unity.Example
{
    public abstract class MenuBase : ConsoleBase
    {
        protected abstract void GetGui();

        protected void OnGUI()
        {
            GetGui();
        }

        protected void HandleResult(IResult result)
        {
            if (result == null)
            {
                LastResponse = "Null Response";
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                LastResponse = "Error Response:\n" + result.Error;
            }
            else if (result.Cancelled)
            {
                LastResponse = "Cancelled Response:\n" + result.RawResult;
            }
            else
            {
                LastResponse = result.RawResult;
            }
            Status = result == null || !string.IsNullOrEmpty(result.Error) ? "Error" : "Success";
            Console.WriteLine("Result: " + LastResponse);
        }
    }
}
