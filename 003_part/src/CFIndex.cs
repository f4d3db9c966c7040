// CoreFoundation's CFIndex is the pointer-sized index IntPtrIndex declares.
global using CFIndex = IntPtrIndex;
