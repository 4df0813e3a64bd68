namespace CyleTecStream;

public struct EKReplCell {
	internal int old;
	internal int new_;
}
