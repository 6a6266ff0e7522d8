/*
 * Takes a DataCompare through Prepare and reports two boolean states.
 */
using Belverel.DataSync.Engine;

internal interface ICompareValidator
{
	void Prepare(DataCompare compare);

	bool IsReady();

	bool CanRun();
}
