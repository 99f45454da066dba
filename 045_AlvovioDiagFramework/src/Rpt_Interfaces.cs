/*
 * Contracts a report drives: each test and information entry runs against the report, and each
 * expression matches a comparable value for a test.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Framework {
    public interface ITest {
        void Run(Report report);
        string GetGuidForTest();
    };

    public interface IInformation {
        void Run(Report report);
    };

    public interface IExpression {
        bool Match<T>(ITest iTest, Report report, T value) where T : System.IComparable<T>;
    }
}
