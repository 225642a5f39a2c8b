using System.Collections.Generic;
using Brirero.Parcel;
using Xunit;

namespace Tests.Parcel
{
    public class ExtensionLibBaseTests
    {
        [Fact]
        public void ErrorsAreListedByIndexOrAllAndClearedByReset()
        {
            var elb = new ExtensionLibBase();
            var e1 = new CommonError("10", "First", CommonError.CommonErrorSeverityType.ERROR);
            var e2 = new CommonError("20", "Second", CommonError.CommonErrorSeverityType.CRITICAL);
            // Calls accumulate: two calls of one error each give ErrorCount 2. A null alert list
            // and an empty one both leave no alert.
            elb.SetErrorsAndAlerts(new List<CommonError> { e1 }, null);
            elb.SetErrorsAndAlerts(new List<CommonError> { e2 }, new List<CommonAlert>());

            Assert.True(elb.HasError);
            Assert.False(elb.HasAlert);
            Assert.Equal(2, elb.ErrorCount);
            // Indexes are 0-based. An index of -1 lists all entries numbered from 1, each followed
            // by "\n", and an out-of-range index gives "".
            Assert.Equal(e2.ToString(), elb.GetErrorString(1));
            Assert.Equal("[10] First", elb.GetShortErrorString(0));
            Assert.Equal("Error 1=" + e1 + "\nError 2=" + e2 + "\n", elb.GetErrorString(-1));
            Assert.Equal("Error 1=[10] First\nError 2=[20] Second\n", elb.GetShortErrorString(-1));
            Assert.Equal("", elb.GetErrorString(2));
            Assert.Equal("", elb.GetShortErrorString(5));
            // Each call logs the count it was given, here 1 both times.
            Assert.Contains("Discovered 1 transaction error(s).", elb.TransactionLog);
            Assert.Contains(e1.ToString(), elb.TransactionLog);

            // Reset clears the errors and the transaction log.
            elb.Reset();
            Assert.False(elb.HasError);
            Assert.Equal("", elb.GetErrorString(-1));
            Assert.Equal("", elb.GetShortErrorString(0));
            Assert.Equal("", elb.TransactionLog);
        }

        [Fact]
        public void AlertsAreListedByIndexOrAllAndClearedByReset()
        {
            var elb = new ExtensionLibBase();
            var a1 = new CommonAlert("1", "Heads up", CommonAlert.CommonAlertSeverityType.WARNING, "Svc");
            // Built without the fourth argument, yet its short form is still "[code] message".
            var a2 = new CommonAlert("2", "Note", CommonAlert.CommonAlertSeverityType.INFO);
            elb.SetErrorsAndAlerts(null, new List<CommonAlert> { a1, a2 });

            Assert.False(elb.HasError);
            Assert.Equal(2, elb.AlertCount);
            Assert.Equal(a1.ToString(), elb.GetAlertString(0));
            Assert.Equal("[2] Note", elb.GetShortAlertString(1));
            Assert.Equal("Alert 1=" + a1 + "\nAlert 2=" + a2 + "\n", elb.GetAlertString(-1));
            Assert.Equal("Alert 1=[1] Heads up\nAlert 2=[2] Note\n", elb.GetShortAlertString(-1));
            Assert.Equal("", elb.GetAlertString(3));
            Assert.Equal("", elb.GetShortAlertString(2));
            Assert.Contains("Discovered 2 transaction alert(s).", elb.TransactionLog);

            elb.Reset();
            Assert.False(elb.HasAlert);
            Assert.Equal("", elb.GetAlertString(-1));
            Assert.Equal("", elb.GetShortAlertString(-1));
        }
    }
}
