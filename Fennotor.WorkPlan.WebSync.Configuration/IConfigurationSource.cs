/*
 * Contract for loading and saving a Configuration from some store.
 */
namespace Fennotor.WorkPlan.WebSync.Configuration
{
	public interface IConfigurationSource
	{
		Configuration Load();
		void Save(Configuration config);
	}
}
