segment 1 of the greetings video
