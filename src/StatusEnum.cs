/*
 * Lists seven named states: idle, running, three kinds of request, and two finishing outcomes.
 */
using System.Windows.Forms;
using System.Data.SqlClient;


namespace SqlMyTunesMC
{
  public enum StatusEnum
  {
    Idle, 
    Running, 
    StopRequest, 
    CloseRequest, 
    ShutdownRequest, 
    FinishingSuccessful, 
    FinishingNotSuccessful
  }

}
