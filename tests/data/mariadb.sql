-- Sample database for the tests on MariaDB (schema name = the program's database name)
DROP DATABASE IF EXISTS sample_my;
CREATE DATABASE sample_my;
USE sample_my;
CREATE TABLE customers (id INT PRIMARY KEY, name VARCHAR(40)) CHARACTER SET latin1;
CREATE TABLE orders (oid INT PRIMARY KEY, cust INT, item VARCHAR(40),
  CONSTRAINT fk_orders_cust FOREIGN KEY (cust) REFERENCES customers (id)) CHARACTER SET latin1;
INSERT INTO customers VALUES (1, 'Ada'), (2, 'Bob');
INSERT INTO orders VALUES (10, 1, 'pen'), (11, 2, 'ink'), (12, 1, 'pad');
CREATE USER IF NOT EXISTS 'sqlrepo'@'localhost' IDENTIFIED BY 'sqlrepo';
GRANT ALL ON sample_my.* TO 'sqlrepo'@'localhost';
