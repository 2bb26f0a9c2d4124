/*
 * Lists nine named values with explicit integer codes from zero through eight.
 */
namespace isyncu
{
	public enum AddType {
		cloud=0, folder=1, network=2, one_way=3, mobile=4,
		flashdrive=5, backintime=6, edit_folder=7, edit_remote=8
	};
}
