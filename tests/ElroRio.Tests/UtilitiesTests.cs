using System.Threading;
using PhotoLib;
using Xunit;

namespace ElroRio.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void WaitUntilConditionRunsTheActionOnAWorkerOnceTheConditionHolds()
        {
            bool condition = false;
            int actionThread = 0;
            ManualResetEventSlim ran = new ManualResetEventSlim();

            Utilities.WaitUntilCondition(() => condition, () =>
            {
                actionThread = Thread.CurrentThread.ManagedThreadId;
                ran.Set();
            });

            Assert.False(ran.Wait(300));
            condition = true;
            Assert.True(ran.Wait(5000));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, actionThread);
        }
    }
}
