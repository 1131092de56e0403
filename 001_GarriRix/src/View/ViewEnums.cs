/*
 * Size codes and card ids that CapProxy turns into offsets and names.
 */
namespace GarriRix.View {
	internal enum VideoSize { MINI = 0, SMALL = 1, LARGE = 2 }

	internal enum TVCardId { Nocard = 0, M116, A16D, M780, AVerCard, Cnt };
}
