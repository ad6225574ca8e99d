segment 2 of the greetings video
