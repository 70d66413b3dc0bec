-- Schema of the Letschat server's database, from the SQL in UserDAL, ChatDAL and HandleClientConnection.
-- Loading it again keeps what is there.
CREATE DATABASE IF NOT EXISTS letschatdb;
USE letschatdb;

-- UserDAL.retrieveData reads SELECT * by position: keep the column order
CREATE TABLE IF NOT EXISTS user (
  UserId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(50) NOT NULL,
  Password VARCHAR(100) NOT NULL,
  FullName VARCHAR(100) NOT NULL DEFAULT '',
  Email VARCHAR(100) NOT NULL,
  DisplayName VARCHAR(100) NOT NULL DEFAULT '',
  Status VARCHAR(255) NOT NULL DEFAULT '',
  ActivationCode CHAR(10) NOT NULL,
  UserSession VARCHAR(10) NOT NULL DEFAULT 'OFFLINE',
  IpAddress VARCHAR(45) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS friendlist (
  UserId1 INT NOT NULL,
  UserId2 INT NOT NULL,
  FOREIGN KEY (UserId1) REFERENCES user (UserId) ON DELETE CASCADE,
  FOREIGN KEY (UserId2) REFERENCES user (UserId) ON DELETE CASCADE
);

-- deleteChat: one flag per side (user1, user2), '1' while the chat is in that user's list
CREATE TABLE IF NOT EXISTS chatlist (
  ChatListId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user1 INT NOT NULL,
  user2 INT NOT NULL,
  ipAddress VARCHAR(45) NOT NULL DEFAULT '',
  timeStart DATETIME NOT NULL,
  deleteChat CHAR(2) NOT NULL DEFAULT '11',
  LastReplyId INT NULL
);

CREATE TABLE IF NOT EXISTS chatreply (
  replyId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  chatlistId INT NOT NULL,
  senderId INT NOT NULL,
  senderIp VARCHAR(45) NOT NULL DEFAULT '',
  text TEXT NOT NULL,
  time DATETIME NOT NULL
);

-- ChatDAL.getChatList shows each chat with its last reply
CREATE TRIGGER IF NOT EXISTS chatreply_last AFTER INSERT ON chatreply FOR EACH ROW
  UPDATE chatlist SET LastReplyId = NEW.replyId WHERE ChatListId = NEW.chatlistId;
