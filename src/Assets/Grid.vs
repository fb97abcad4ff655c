// Placeholder Grid.vs: the stand-in renderer does not compile shaders.
