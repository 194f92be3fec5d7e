using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AIM_InstallReadinessCheck
{
    /// <summary>
    /// Interface to be implemented for using the Install Readiness Check module.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The main reason for clients to run the Install Readiness Check module is to verify if all the requirements are fulfilled for upgrading
    /// and/or successfully installing the selected Notification Server and Solutions.
    /// </para>
    /// <para>
    /// In order to successfully install an Brareza product, all critical checks must pass, otherwise the release package will not allow the upgrade.
    /// Warning checks are recommendations for the user doing the upgrade/install, and should also be fixed, but are not requirements to upgrade.
    /// Critical and warning checks can be distinguished by the type used based on this <see cref="IInstallReadinessCheck"/> interface.
    /// </para>
    /// <para>
    /// It is mandatory to declare all the used string resources in advance by using the <see cref="InstallReadinessCheckStrings"/> class,
    /// which passes all the string resources informations back to the caller module. Alternatively the string resources can also be read from the
    /// stringResources <see cref="Hashtable"/>.
    /// </para>
    /// </remarks>
    [System.CLSCompliant(true)]
    public interface IInstallReadinessCheck
    {
        /// <summary>
        /// Implements an install readiness check.
        /// </summary>
        /// <param name="installReadinessCheckStrings">
        /// Declaring all string resources to be used in advance is <b>mandatory</b>, since it will be used for presentation to the user.
        /// </param>
        /// <param name="stringResources">Resource of string names and the corresponding localized string to it</param>
        /// <returns>
        /// If the validation was successful <see cref="InstallReadinessCheckResult.Success"/> if not
        /// one of the other return values indicating the specific error condition.
        /// </returns>
        InstallReadinessCheckResult RunInstallReadinessCheck(out InstallReadinessCheckStrings installReadinessCheckStrings, Hashtable stringResources);
    }

    /// <summary>
    /// Same check contract as IInstallReadinessCheck, with the ids of the products chosen for
    /// install also passed in.
    /// </summary>
    [System.CLSCompliant(true)]
    public interface IInstallReadinessCheckWithSelectedComponents
    {
        InstallReadinessCheckResult RunInstallReadinessCheck(out InstallReadinessCheckStrings installReadinessCheckStrings, Hashtable stringResources, IList<Guid> selectedProductsToInstall);
    }

    /// <summary>
    /// Interface to be implemented for using the Install Readiness Check module with the option to fix failed-critical-checks.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This interface extends the <see cref="IInstallReadinessCheck"/> interface, the only difference is the ability that it have to
    /// fix critical checks that the regular Install Readiness Check module don't.
    /// </para>
    /// <para>
    /// It is mandatory to declare all string resources to be used in advance by using the <see cref="InstallReadinessCheckStrings"/>, class
    /// which will pass all the string resources informations back to the caller module.
    /// </para>
    /// <para>
    /// See the <see cref="IInstallReadinessCheck.RunInstallReadinessCheck"/> method for a more detailed description.
    /// </para>
    /// </remarks>
    [System.CLSCompliant(true)]
    public interface IInstallReadinessFixableCriticalCheck : IInstallReadinessCheck
    {
        /// <summary>
        /// Implements the fix to some error cases of an install readiness check.
        /// </summary>
        /// <remarks>
        /// The caller module, this Install Readiness Check module, will only call this method if the corresponding readiness check
        /// have failed.
        /// </remarks>
        /// <param name="stringResources">Resource of string names and the corresponding localized string to it</param>
        /// <returns>
        /// If the validation was successful <see cref="InstallReadinessFixResult.Success"/> if not
        /// one of the other return values describing the error condition.
        /// </returns>
        InstallReadinessFixResult RunInstallReadinessCriticalFix(Hashtable stringResources);
    }

    /// <summary>
    /// Enables the Install Readiness Check to automatically fix Warning failures.
    /// </summary>
    [System.CLSCompliant(true)]
    public interface IInstallReadinessFixableWarningCheck : IInstallReadinessCheck
    {
        /// <summary>
        /// Implements the fix to some warning cases of an install readiness check.
        /// </summary>
        /// <param name="stringResources">Resource of string names and the corresponding localized string to it</param>
        /// <returns>
        /// If the validation was successful <see cref="InstallReadinessFixResult.Success"/> if not
        /// one of the other return values describing the error condition.
        /// </returns>
        /// <remarks>
        /// The caller module, this Install Readiness Check module, will only call this method if the corresponding readiness check
        /// have failed (warning).
        /// </remarks>
        InstallReadinessFixResult RunInstallReadinessWarningFix(Hashtable stringResources);
    }
}
