// The host's part: the start scene runs one frame per line read from stdin.
Engine.EngineRuntime.Run(args[0], args[1], Console.In);
