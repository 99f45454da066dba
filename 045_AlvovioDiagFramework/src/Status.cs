/*
 * Status declares no members of its own beyond IResult.
 */
namespace Alvovio.Diag.Framework {
    public class Status : IResult {
    }
}
