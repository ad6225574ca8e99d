segment 0 of the greetings video
