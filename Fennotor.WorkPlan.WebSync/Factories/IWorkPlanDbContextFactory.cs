/*
 * Hands out a new WorkPlanDbContext through CreateUniTDbContext.
 */
using Fennotor.WorkPlan.Data.EFModels.WorkPlan;

namespace Fennotor.WorkPlan.WebSync.Factories
{
    public interface IWorkPlanDbContextFactory
    {
        WorkPlanDbContext CreateUniTDbContext();
    }
}
