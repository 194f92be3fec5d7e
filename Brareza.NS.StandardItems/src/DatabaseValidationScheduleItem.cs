/*
 * A scheduled item that loads a list of validations from its XML and, on each schedule call, runs
 * every validation's check queries against the database. A check that fails triggers the
 * validation's repair query in a separate context that is committed or rolled back. Deadlocks are
 * retried by the shared deadlock helper with growing delays. Timeouts are retried here by
 * rerunning the whole validation. Other errors are logged, and the loop moves on to the next
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using System.Runtime.InteropServices;
using Brareza.Database;

namespace Brareza.NS.StandardItems
{

  [Guid("8AC26A75-3BF4-4493-93F8-DBE7A235E9EA")]
  public class DatabaseValidationScheduleItem : Item, IItemScheduling
	{
    /// <summary>
    /// Filled by OnFromXml and written back by OnToXml; an empty list makes OnSchedule do nothing.
    /// </summary>
    private List<Validation> validations = new List<Validation>( );

    protected override void OnFromXml( XmlNode itemElem )
    {
      base.OnFromXml( itemElem );

      // Clearing first makes a reload replace the validations rather than append to them.
      validations.Clear( );
      XmlNodeList validationNodeList = itemElem.SelectNodes("validations/validation");
      foreach (XmlNode validationNode in validationNodeList)
      {
        validations.Add(Validation.FromXml(validationNode));
      }
    }

    protected override void OnToXml( XmlTextWriter xmlBuilder )
    {
      base.OnToXml( xmlBuilder );
      // Each validation writes its own "validation" element, so the output matches the
      // "validations/validation" path that OnFromXml reads.
      xmlBuilder.WriteStartElement("validations");

      foreach (Validation validation in validations)
      {
        validation.OnToXml(xmlBuilder);
      }

      xmlBuilder.WriteEndElement();
    }

    #region Schedule

    public override void OnSchedule( string identifier )
    {
      // Returning early avoids opening a database context when there is nothing to check.
      if (validations.Count == 0) return;

      // This outer context is used only to classify exceptions that escape the retry helper.
      using (DatabaseContext context = DatabaseContext.GetContext())
      {
        foreach (Validation validation in validations)
        {
          // The timeout count starts again for each validation.
          int retryCount = 0;
          bool retryQuery = true;

          while (retryQuery)
          {
            // Set inside the delegate just before each query runs, so the failure logs below name
            // the query that was running.
            string currentCommand = string.Empty;

            // Only the timeout branch sets this again, so any other outcome ends the loop for this
            // validation.
            retryQuery = false;
            try
            {
              DatabaseContext.PerformWithDeadlockRetry(
                Brareza.NS.Configuration.Core.DBDeadlockMaxRetries,
                delegate
                {
                  foreach (ValidationQuery checkQuery in validation.CheckQueries)
                  {
                    currentCommand = checkQuery.Name;
                    // When Execute returns false, the validation's repair query runs, and the
                    // remaining check queries are skipped.
                    if (!checkQuery.Execute())
                    {
                      EventLog.ReportWarning(String.Format("DatabaseValidationSchedule: CheckQuery '{0}' returned results, running repair.", checkQuery.Name));

                      using (DatabaseContext repairContext = DatabaseContext.GetContext(true))
                      {
                        // On failure the repair is rolled back and the exception is rethrown, so
                        // the deadlock helper and the catch below still see it.
                        try
                        {
                          currentCommand = validation.RepairQuery.Name;
                          validation.RepairQuery.Execute();
                          repairContext.Commit();
                        }
                        catch
                        {
                          repairContext.Rollback();
                          throw;
                        }
                      }
                      break;
                    }
                  }
                },
                delegate(DeadlockRetryArgs retryArgs)
                {
                  EventLog.ReportWarning(string.Format("DatabaseValidationSchedule: Deadlock #{0} encountered, retrying to execute query. This warning is normal on systems encountering heavy loads!", retryArgs.RetryCount));
                  // The delay grows linearly: with a 100 ms setting, retries 1, 2 and 3 wait 100,
                  // 200 and 300 ms.
                  Thread.Sleep(Brareza.NS.Configuration.Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);
                }
                );
            }
            catch (Exception ex)
            {
              // A deadlock reaching this point has already used up the helper's retries, so it is
              // only reported.
              DatabaseExceptionType exceptionType = context.IdentifyException(ex);
              if (exceptionType == DatabaseExceptionType.DatabaseDeadlock)
              {
                EventLog.ReportException(string.Format("DatabaseValidationSchedule: encountered numerous deadlocks for the following query and reached the maximum limit of #{0} retries -> [ {1} ]",
                  Brareza.NS.Configuration.Core.DBDeadlockMaxRetries,
                  currentCommand ),
                  ex
                  );
              }
              else if (exceptionType == DatabaseExceptionType.DatabaseTimeout)
              {
                // This uses post-increment. With a limit of 3, timeouts seen at counts 0 to 3 are
                // retried, giving four retries. The fifth timeout fails the check and is reported
                // with a count of 5.
                if (retryCount++ <= Brareza.NS.Configuration.Core.DBTimeoutMaxRetries)
                {
                  retryQuery = true;
                  EventLog.ReportWarning(string.Format("RunQueryOnScheduleItem: Timeout #{0} encountered, retrying to execute query. This warning is normal on systems encountering heavy loads!", retryCount));
                  Thread.Sleep(Brareza.NS.Configuration.Core.DBTimeoutDelayMSecs);
                }
                else
                {
                  EventLog.ReportException(string.Format("DatabaseValidationSchedule: encountered numerous timeouts for the following query and reached the maximum limit of #{0} retries -> [ {1} ]",
                    retryCount,
                    currentCommand ),
                    ex
                    );
                }
              }
              else
              {
                // Other errors are not retried; the loop goes on to the next validation.
                EventLog.ReportException(string.Format("Item {0} failed to run SQL query", Guid ), ex );
              }
            }
          }
        }
      }
    }
    #endregion

	}
}
