/*
 * Runs a synchronisation plan. It collects the compare items marked Sync, passes them to the
 * destination writer, and receives progress and errors back through this form's status methods.
 * Optional automation hooks run before the write, where they can cancel it, on any caught failure,
 * and at the end with a result summary. Message only traces informational text, while LogMessage
 * also counts errors in _totalErrors, which the end result reports. CompleteResults runs in the
 * finally block on every path, including cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Properties;

/// <summary>
/// The program's FCopyData (joined from the other version's SynchronisationForm): the copy loop; the dialog half is Belverel/DataSync/Studio/FCopyData.cs.
/// </summary>
internal sealed partial class FCopyData : Form, IDataSynchronizationStatus
{
    /// <summary>
    /// Shows a message.
    /// </summary>
    /// <param name="message">Message to show.</param>
    public void Message(string message)
    {
        // Informational text only; it is not counted as an error.
        Trace.TraceInformation(message);

        LogMessageInternal(message);
    }

    /// <summary>
    /// Log a message
    /// </summary>
    /// <param name="message">The message to log</param>
    public void LogMessage(string message)
    {
        Trace.TraceError(message);

        // Interlocked makes the increment atomic, so concurrent callers cannot lose counts.
        Interlocked.Increment(ref _totalErrors);

        LogMessageInternal(message);
    }

    private void RunProject()
    {
        try
        {
            // CancelOperation returns quietly, and the finally block still calls End and
            // CompleteResults. CancelOperationWithErrors throws instead, so the general catch logs
            // it and passes it to Automation.Error.
            if (_currentPlan.Automation != null)
            {
                var automationInfo = new ProjectAutomationCompareResult(_currentPlan.DataCompare);

                _currentPlan.Automation.BeforeSynchronisation(automationInfo);

                if (automationInfo.Cancel == ProjectAutomationResultCancellation.CancelOperation)
                {
                    return;
                }

                if (automationInfo.Cancel == ProjectAutomationResultCancellation.CancelOperationWithErrors)
                {
                    throw new ApplicationException(Resources.DSSTAT_ABORTED);
                }
            }

            // Controls are disabled only after the before-hook, and re-enabled only when Execute
            // returns normally.
            Enable(false);

            var destWriter = _currentPlan.DataCompare.DestObject.GetWriter();
            destWriter.DataCompare = _currentPlan.DataCompare;
            destWriter.Automation = _currentPlan.Automation;

            List<DataCompareItem> added = null;
            List<DataCompareItem> changed = null;
            List<DataCompareItem> deleted = null;

            // Each list stays null when the plan or the destination disables that operation, and
            // null is then passed to Execute for it.
            if (_currentPlan.WriteAdded && _currentPlan.DataCompare.DestObject.EnableAdd)
            {
                added = new List<DataCompareItem>();

                for (int i = 0; i < _currentPlan.DataCompare.Missing.Count; i++)
                {
                    if (_currentPlan.DataCompare.Missing[i].Sync)
                    {
                        added.Add(_currentPlan.DataCompare.Missing[i]);
                    }
                }
            }

            if (_currentPlan.WriteChanged && _currentPlan.DataCompare.DestObject.EnableUpdate)
            {
                changed = new List<DataCompareItem>();

                for (int i = 0; i < _currentPlan.DataCompare.Changed.Count; i++)
                {
                    if (_currentPlan.DataCompare.Changed[i].Sync)
                    {
                        changed.Add(_currentPlan.DataCompare.Changed[i]);
                    }
                }
            }

            // Rows to delete are taken from DataCompare.Added, not from a separate list.
            if (_currentPlan.DeleteChanged && _currentPlan.DataCompare.DestObject.EnableDelete)
            {
                deleted = new List<DataCompareItem>();

                for (int i = 0; i < _currentPlan.DataCompare.Added.Count; i++)
                {
                    if (_currentPlan.DataCompare.Added[i].Sync)
                    {
                        deleted.Add(_currentPlan.DataCompare.Added[i]);
                    }
                }
            }

            // A null list is reported as zero items in the ready message.
            Trace.TraceInformation(Resources.DSSTAT_READY, (added != null ? added.Count : 0), (changed != null ? changed.Count : 0), (deleted != null ? deleted.Count : 0));

            // Passes this form as the status sink, so the writer reports through Message and
            // LogMessage.
            destWriter.Execute(added, changed, deleted, _currentPlan.DataCompare.DestObject, this);

            Enable(true);
        }
        catch (Belverel.DataSync.Providers.SharePoint.SharePointUpdateException ex)
        {
            LogMessage(ex.Message);
            // SharePoint failures also log the exception's Xml text as a separate error entry.
            LogMessage(ex.Xml);

            if (_currentPlan.Automation != null)
            {
                _currentPlan.Automation.Error(new ProjectAutomationException() { ExceptionObject = ex });
            }
        }
        catch (System.Net.WebException webEx)
        {
            if (webEx.Response != null)
            {
                // Reading the response body can itself fail; in that case only the web exception's
                // message is logged.
                try
                {
                    using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        LogMessage(webEx.Message + Environment.NewLine + reader.ReadToEnd());
                    }
                }
                catch
                {
                    LogMessage(webEx.Message);
                }
            }
            else
            {
                LogMessage(webEx.Message);
            }

            if (webEx.InnerException != null)
            {
                LogMessage(webEx.InnerException.Message);
            }

            if (_currentPlan.Automation != null)
            {
                _currentPlan.Automation.Error(new ProjectAutomationException() { ExceptionObject = webEx });
            }
        }
        catch (Exception ex)
        {
            LogMessage(ex.Message);

            if (ex.InnerException != null)
            {
                LogMessage(ex.InnerException.Message);
            }

            if (_currentPlan.Automation != null)
            {
                _currentPlan.Automation.Error(new ProjectAutomationException() { ExceptionObject = ex });
            }
        }
        finally
        {
            if (_currentPlan.Automation != null)
            {
                // A failure inside End is logged, not thrown, so CompleteResults still runs.
                try
                {
                    // HasChanges and the compare result are taken from DataCompare after the write
                    // has run.
                    _currentPlan.Automation.End(new ProjectAutomationResult()
                        {
                            Success = AutomationSynchronizationSuccessful,
                            TotalErrors = _totalErrors,
                            HasChanges = _currentPlan.DataCompare.HasChanges(),
                            CompareResult = new ProjectAutomationCompareResult(_currentPlan.DataCompare)
                        });
                }
                catch (Exception ex)
                {
                    LogMessage(ex.Message);
                }
            }

            CompleteResults();
        }
    }
}
