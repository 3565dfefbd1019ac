/*
 * Runs one diagnostic delegate on the thread pool and records its start and finish. Any exception
 * from the delegate, including one from a null Test, is logged and turned into an
 * UnhandledException result, so Finish is reached in every case.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Diagnostics
{
    public class DiagnosticTest : AbstractDiagnosticTest
    {
        public Func<ConditionInfo> Test { get; }

        public DiagnosticTest(string testName, Func<ConditionInfo> test) : base(testName)
        {
            Test = test;
        }

        public async Task RunTest()
        {
            // Log Start
            Start(true);
            ConditionInfo result;
            try
            {
                result = await Task.Run(() => Test());
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                result = new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.DiagnosticTest_RunTest);
            }
            
            //Log Finish
            Finish(result, true);
        }
    }
}
