// Placeholder Particle.vs: the stand-in renderer does not compile shaders.
