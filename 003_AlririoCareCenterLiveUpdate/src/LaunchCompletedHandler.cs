/*
 * Handler type that receives only a LaunchCompletedEventArgs, without sender.
 */
namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void LaunchCompletedHandler(LaunchCompletedEventArgs e);
}
