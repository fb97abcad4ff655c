// Placeholder Grid.fs: the stand-in renderer does not compile shaders.
