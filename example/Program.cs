Console.WriteLine("example: to be written");
